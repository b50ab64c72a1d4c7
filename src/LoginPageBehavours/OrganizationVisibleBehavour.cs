/*
 * Behaviour that shows its element by setting Visibility to Visible when it is attached.
 */
using System.Windows;

namespace CameraView.LoginPageBehavours
{
    public class OrganizationVisibleBehavour : LoginPageOrganizationBehaviour
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Visibility = Visibility.Visible;
        }
    }
}

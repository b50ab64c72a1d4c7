/*
 * Behaviour that hides its element by setting Visibility to Collapsed when it is attached.
 */
using System.Windows;

namespace CameraView.LoginPageBehavours
{
    public class OrganizationColapsedBehavour : LoginPageOrganizationBehaviour
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Visibility = Visibility.Collapsed;
        }
    }
}

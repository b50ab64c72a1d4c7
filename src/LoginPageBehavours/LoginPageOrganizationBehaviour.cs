/*
 * Common abstract base for behaviours attached to a FrameworkElement; it adds nothing beyond
 * Behavior itself.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace CameraView.LoginPageBehavours
{
    public abstract class LoginPageOrganizationBehaviour : Behavior<FrameworkElement>
    {
        protected LoginPageOrganizationBehaviour()
        {
        }
    }
}

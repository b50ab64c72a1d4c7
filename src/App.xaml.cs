/*
 * Wires the application's lifetime events. Startup registers the organization login behaviour and
 * shows MainPage. Exit asks the shared BrirarelManager to delete the user session. Unhandled
 * exceptions are logged and then marked handled, so the application keeps running.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using CameraView.LoginPageBehavours;
using BrirarelLib;
using BrirarelLib.BrirarelManagerFiles;
using CameraViewTest1;

namespace CameraView
{
    public partial class App : Application
    {

        public App()
        {
            this.Startup += this.Application_Startup;
            this.UnhandledException += this.Application_UnhandledException;
            this.Exit += OnExit;
            InitializeComponent();
        }

        private void OnExit(object sender, EventArgs eventArgs)
        {
            // Brirarel is set only once a login attempt starts, so exiting before any attempt
            // sends nothing.
            if (ApplicationState.Brirarel != null)
                ApplicationState.Brirarel.SendDeleteUserSession();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // This registration has to come before any Login page is built, because the Login
            // constructor asks PlatformDependentCreator for this realization.
            PlatformDependentCreator.Instance.RegisterInterfaceRealization(typeof(LoginPageOrganizationBehaviour), typeof(OrganizationColapsedBehavour));
            this.RootVisual = new MainPage();
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            BrirarelLib.Utils.SLogger.LogException(e.ExceptionObject);

            // With a debugger attached, the exception is also shown in an ErrorWindow; in every
            // case it ends up marked handled.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                e.Handled = true;
                new ErrorWindow(e.ExceptionObject).Show();
            }
            e.Handled = true;
        }
    }
}

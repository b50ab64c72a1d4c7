/*
 * The main page shown after login. On load it publishes its NavigationService in ApplicationState
 * and sends the user to /Login when no manager exists. Leaving it for any page other than Login
 * while no manager exists also redirects to Login.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using BrirarelLib;
using BrirarelLib.Utils;


namespace CameraView.Views
{
    public partial class MultyView : Page
    {
        public MultyView()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {

        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {    
            ApplicationState.NavigationService = NavigationService;
            
            if (ApplicationState.Brirarel == null)
            {
                var uri = new Uri("/Login", UriKind.Relative);
                NavigationService.Navigate(uri);
            }            
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Excluding Login keeps the redirect from firing when the navigation already goes
            // there.
            if(ApplicationState.Brirarel == null && !(e.Content is Login))
            {
                var uri = new Uri("/Login", UriKind.Relative);
                NavigationService.Navigate(uri);
            }
        }

    }
}

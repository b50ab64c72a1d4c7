/*
 * The root control that hosts the navigation frame. It records the latest mouse event in a static
 * field for other code to read, and reports failed navigations in an ErrorWindow instead of
 * leaving them unhandled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using CameraView.Views;
using CameraViewTest1;
using System.Windows.Input;

namespace CameraView
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Null until the first mouse move over the page.
        /// </summary>
        public static MouseEventArgs LastMousePos; 
        public MainPage()
        {
            InitializeComponent();
            MouseMove += RootVisual_MouseMove;
        }

        void RootVisual_MouseMove(object sender, MouseEventArgs e)
        {
            LastMousePos = e;
        }

        private void ContentFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            e.Handled = true;
            new ErrorWindow(e.Uri).Show();
        }
    }

}

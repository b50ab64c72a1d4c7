/*
 * A navigation page for the About view that only loads its XAML; navigating to it does nothing
 * extra.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using CameraView;

namespace CameraViewTest1
{
    public partial class About : Page
    {
        public About()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {            
        }
    }
}

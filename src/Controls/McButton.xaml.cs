/*
 * Image button whose picture is set through the ImgSource dependency property. It dims the image
 * to 0.8 opacity while the pointer is over it, and restores full opacity on leave and on a left
 * press.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CameraView.Controls
{
    public partial class McButton
    {
        /// <summary>
        /// The null metadata leaves the default value null, so the button shows no image until
        /// ImgSource is set.
        /// </summary>
        public static readonly DependencyProperty ImgSourceProperty =
             DependencyProperty.Register("ImgSource", typeof(ImageSource), typeof(McButton), null);

        public ImageSource ImgSource
        {
            get { return (ImageSource)GetValue(ImgSourceProperty); }
            set { SetValue(ImgSourceProperty, value); }
        }

        public McButton()
        {
            InitializeComponent();
        }

        private void mainGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            BtnImg.Opacity = 0.8;
        }

        private void mainGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            BtnImg.Opacity = 1;
        }

        private void MainGrid_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BtnImg.Opacity = 1;
        }
    }
}

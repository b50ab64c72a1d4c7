/*
 * Image button that swaps between a normal picture and a hover picture. Setting ImageSource builds
 * both bitmaps; the hover path is the normal path with "_a" inserted before a three-letter
 * extension. Mouse enter shows the hover picture, while leave, load and left press show the normal
 * one. _isMouseOver lets a later change of ImageSource show the right picture for where the
 * pointer is.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CameraView.Controls
{
    public partial class TwoPictureButton : INotifyPropertyChanged
    {
        private bool _isMouseOver;
        private ImageSource _hoverImageSource;
        private ImageSource _imageSource;
        private Uri _imageUri;
        public static readonly DependencyProperty ToolTipProperty;

        static TwoPictureButton()
        {
            ToolTipProperty =
                DependencyProperty.Register("ToolTip", typeof(string), typeof(TwoPictureButton),
                    new PropertyMetadata("", OnToolTipChanged));
        }

        /// <summary>
        /// Empty callback, so a change of ToolTip has no effect here beyond the stored value and
        /// the PropertyChanged raised by the setter.
        /// </summary>
        private static void OnToolTipChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
        }

        public Uri ImageSource
        {
            get { return _imageUri; }
            set
            {
                _imageUri = value;
                _imageSource = new BitmapImage(_imageUri);
                string imageUrl = _imageUri.ToString();
                // Assumes the path ends in a dot and three characters. Example: "/Images/play.png"
                // gives "/Images/play_a.png". The hover Uri is always made relative, whatever kind
                // the given Uri has.
                Uri hoverUri = new Uri(imageUrl.Substring(0, imageUrl.Length - 4) + "_a." +
                                       imageUrl.Substring(imageUrl.Length - 3, 3), UriKind.Relative);
                _hoverImageSource = new BitmapImage(hoverUri);
                OnPropertyChanged("ImageSource");
                // Picks the picture that matches the pointer, so changing the image while hovering
                // does not drop the hover look.
                if (_isMouseOver)
                {
                    Img.Source = _hoverImageSource;
                }
                else
                {
                    Img.Source = _imageSource;
                }
            }
        }

        public string ToolTip
        {
            get { return (string)GetValue(ToolTipProperty); }
            // PropertyChanged is raised as well as setting the dependency property, so listeners
            // that use INotifyPropertyChanged also see the change.
            set { SetValue(ToolTipProperty, value); OnPropertyChanged("ToolTip"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public TwoPictureButton()
        {
            InitializeComponent();
        }

        private void LayoutRoot_MouseEnter(object sender, MouseEventArgs e)
        {
            _isMouseOver = true;
            Img.Source = _hoverImageSource;
        }

        private void LayoutRoot_MouseLeave(object sender, MouseEventArgs e)
        {
            _isMouseOver = false;
            Img.Source = _imageSource;
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            Img.Source = _imageSource;
            _isMouseOver = false;
        }

        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The flag is set to true, but the normal picture is shown while the button is
            // pressed.
            _isMouseOver = true;
            Img.Source = _imageSource;
        }
    }
}

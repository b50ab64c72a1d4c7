/*
 * Displays an image through the bindable ImageSource property and signals PropertyChanged whenever
 * it is set, so bound elements refresh. The mouse handlers restyle the border: white while the
 * pointer is over the grid, and a semi-transparent black after the pointer leaves or the left
 * button is pressed.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CameraView.Controls
{
    public partial class PictureButton : UserControl, INotifyPropertyChanged
    {
        private ImageSource _imageSource;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the new image equals
        /// the old one.
        /// </summary>
        public ImageSource ImageSource {
            get { return _imageSource; }
            set { 
                _imageSource = value; 
                OnPropertyChanged(new PropertyChangedEventArgs("ImageSource"));
            }
        }

        public PictureButton()
        {
            InitializeComponent();
        }

        private void Grid_MouseEnter_1(object sender, MouseEventArgs e) {
            LoginButtonBorder.BorderBrush = new SolidColorBrush(Colors.White);
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e) {
            // Alpha 170 of 255 makes the resting border about two-thirds opaque black.
            LoginButtonBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(170, 0, 0, 0));
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised only when at least one handler is attached; with none, nothing
        /// happens.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        #endregion

        private void Grid_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing restores the resting brush, so the white highlight stays off until the
            // pointer leaves and enters again.
            LoginButtonBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(170, 0, 0, 0));     
        }
    }



}

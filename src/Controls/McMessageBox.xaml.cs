/*
 * A child window that shows a message text and closes with DialogResult true when OK is pressed.
 */
using System.Windows;
using System.Windows.Controls;

namespace CameraView.Controls
{
    public partial class McMessageBox : ChildWindow
    {
        public McMessageBox()
        {
            InitializeComponent();
        }

        public McMessageBox(string text) : this()
        {
            TbInfo.Text = text;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}

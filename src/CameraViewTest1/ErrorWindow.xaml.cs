/*
 * A child dialog that shows error text in one text box. The text comes from an exception (message
 * plus stack trace), from a page URI that failed to load, or from a caller's message and details.
 * OK sets DialogResult, which closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using CameraView;

namespace CameraViewTest1
{
    public partial class ErrorWindow : ChildWindow
    {
        public ErrorWindow(System.Exception e)
        {
            InitializeComponent();

            // With a null exception, the text box keeps whatever the XAML gives it.
            if (e != null)
            {
                ErrorTextBox.Text = e.Message + System.Environment.NewLine + System.Environment.NewLine + e.StackTrace;
            }
        }

        public ErrorWindow(System.Uri uri)
        {
            InitializeComponent();

            if (uri != null)
            {
                ErrorTextBox.Text = "Page not found: \"" + uri.ToString() + "\"";
            }
        }

        public ErrorWindow(string message, string details)
        {
            InitializeComponent();
            ErrorTextBox.Text = message + System.Environment.NewLine + System.Environment.NewLine + details;           
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {            
            this.DialogResult = true;
        }
    }
}

/*
 * Shows the placeholder by writing it into Text itself, in grey, so code that reads Text must
 * check DisplayWatermark to tell a real entry from the placeholder. The placeholder goes up when
 * the control loads, or loses focus while empty. It comes down when focus arrives, which restores
 * the foreground saved when it went up.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CameraView.Controls
{
    /// <summary>
    /// A text box that shows its Watermark, greyed, as its text while it is empty and has no focus;
    /// DisplayWatermark tells when the text is the watermark.
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
            "Watermark", typeof(string), typeof(WatermarkTextBox), new PropertyMetadata(null, OnWatermarkChanged));

        private Brush _foreground;

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public bool DisplayWatermark { get; private set; }

        public WatermarkTextBox()
        {
            Loaded += (s, e) => ShowWatermark();
        }

        private static void OnWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBox = (WatermarkTextBox)d;
            // A changed Watermark replaces the shown text only while the placeholder is up;
            // otherwise it appears the next time ShowWatermark runs.
            if (textBox.DisplayWatermark) textBox.Text = textBox.Watermark;
        }

        private void ShowWatermark()
        {
            if (!string.IsNullOrEmpty(Text) || FocusManager.GetFocusedElement() == this) return;
            // The current brush is kept so OnGotFocus can give the text its own colour back after
            // the grey.
            _foreground = Foreground;
            Foreground = new SolidColorBrush(Colors.Gray);
            DisplayWatermark = true;
            Text = Watermark;
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            if (!DisplayWatermark) return;
            DisplayWatermark = false;
            Foreground = _foreground;
            Text = string.Empty;
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            ShowWatermark();
        }
    }
}

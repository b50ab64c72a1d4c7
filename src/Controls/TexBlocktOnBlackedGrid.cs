/*
 * Grid that shows white text, aligned to the bottom with 3 units of padding, on a BlackedGrid
 * background built in the constructor. The inner TextBlock binds its Text and FontSize to this
 * control's own dependency properties, so setting Text or FontSize updates the shown text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace CameraView.Controls
{
    public  class TexBlocktOnBlackedGrid : Grid
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TexBlocktOnBlackedGrid),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Registered as an int with a default of 12, so the text shows at size 12 when FontSize is
        /// not set.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty =
             DependencyProperty.Register("FontSize", typeof(int), typeof(TexBlocktOnBlackedGrid),
                 new PropertyMetadata(12));

        public TexBlocktOnBlackedGrid()
        {
            var background = new BlackedGrid();
            var tb = new TextBlock { Foreground = new SolidColorBrush(Colors.White), VerticalAlignment = VerticalAlignment.Bottom, Padding = new Thickness(3) };            
            // With Source set to this control, the binding path is resolved against these
            // dependency properties rather than any DataContext.
            tb.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = this });
            tb.SetBinding(TextBlock.FontSizeProperty, new Binding("FontSize") { Source = this });
            background.Children.Add(tb);
            Children.Add(background);
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public int FontSize
        {
            get { return (int)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }
    }
}

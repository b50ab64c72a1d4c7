/*
 * A Grid that adds a black child grid as its first child, so children added later draw above it as
 * a dimming layer. The child's opacity follows BackgroundOpacity, which defaults to 0.5.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CameraView.Controls
{
    public class BlackedGrid : Grid
    {
        #region properties
        public static DependencyProperty BackgroundOpacityProperty = DependencyProperty.Register("BackgroundOpacity",
							typeof(double), typeof(BlackedGrid), new PropertyMetadata(0.5));
 
		public double BackgroundOpacity
		{
			get { return (double)GetValue(BackgroundOpacityProperty); }
			set { SetValue(BackgroundOpacityProperty, value); }
		}

        #endregion

        public BlackedGrid()
        {
            // The fixed 0.5 opacity is replaced by the binding set just below.
            var g = new Grid
                        {
                            Background = new SolidColorBrush(Colors.Black),
                            Opacity = 0.5
                        };

            // Binding to this control's BackgroundOpacity means later changes to that property
            // restyle the black layer.
            g.SetBinding(OpacityProperty, new System.Windows.Data.Binding("BackgroundOpacity") { Source = this });
            Children.Add(g);
        }
    }
}

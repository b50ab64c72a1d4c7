/*
 * Lets the user drag out a rectangle on LayoutRoot with the left mouse button while CanDraw is
 * true. A press starts a new orange Rectangle at the press point, moves resize it from that fixed
 * corner, and a release raises RectangleDrawn with the press and release points and then removes
 * the shape. Leaving the area discards the shape without raising the event. The three mouse
 * handlers share _isMoseLeftButtonDown, _rec and _firstPoint, so a move or release acts only after
 * a press inside this control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CameraView.Controls
{
    public partial class DrawnRectangle
    {
        private bool _isMoseLeftButtonDown;
        private Rectangle _rec;
        private Point _firstPoint;
        private ScaleTransform _scaleTransform;

        /// <summary>
        /// The setter changes the object it is given, resetting it to scale 1 about the origin.
        /// </summary>
        public ScaleTransform ScaleTransform
        {
            get { return _scaleTransform; }
            set
            {
                _scaleTransform = value;
                _scaleTransform.ScaleX = 1;
                _scaleTransform.ScaleY = 1;
                _scaleTransform.CenterX = 0;
                _scaleTransform.CenterY = 0;
            }
        }

        public event RectangleDrawnEventhabdler RectangleDrawn;

        protected virtual void OnRectangleDrawn(RectangleSrawnEventArgs args)
        {
            RectangleDrawnEventhabdler handler = RectangleDrawn;
            if (handler != null) handler(this, args);
        }

        public bool CanDraw { get; set; }

        public DrawnRectangle()
        {
            InitializeComponent();
        }

        private void LayoutRoot_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!CanDraw)
                return;
            _isMoseLeftButtonDown = true;
            _rec = new Rectangle { Width = 0, Height = 0, StrokeThickness = 2};
            _rec.Stroke = Resources["OrangeBrush"] as Brush;
            // Clearing first removes any rectangle left from an earlier drag, so only one is ever
            // shown.
            LayoutRoot.Children.Clear();
            _firstPoint = e.GetPosition(LayoutRoot);
            Canvas.SetTop(_rec, _firstPoint.Y);
            Canvas.SetLeft(_rec, _firstPoint.X);
            LayoutRoot.Children.Add(_rec);
        }

        private void LayoutRoot_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A press whose X or Y is below 1 returns here without raising the event or clearing,
            // so its rectangle stays on screen. P2 can be left of or above P1, because the points
            // are passed as they are and not ordered.
            if (!CanDraw || !_isMoseLeftButtonDown || _firstPoint.X < 1 || _firstPoint.Y < 1)
                return;
            OnRectangleDrawn(new RectangleSrawnEventArgs { P1 = _firstPoint, P2 = e.GetPosition(LayoutRoot) });
            DeleteRec();
        }

        private void LayoutRoot_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!CanDraw || !_isMoseLeftButtonDown || _rec == null)
                return;
            var pos = e.GetPosition(LayoutRoot);
            var dx = pos.X - _firstPoint.X;
            var dy = pos.Y - _firstPoint.Y;
            // Width and Height cannot be negative. When the pointer is left of or above the start,
            // the left or top edge moves to the pointer and the size uses the absolute difference;
            // otherwise that edge stays at the start.
            // Example: start (50,40), pointer (20,60) gives left 20, width 30, top 40, height 20.
            if (dx > 0)
            {
                Canvas.SetLeft(_rec, _firstPoint.X);
                _rec.Width = dx;
            }
            else
            {
                Canvas.SetLeft(_rec, pos.X);
                _rec.Width = -dx;
            }

            if (dy > 0)
            {
                Canvas.SetTop(_rec, _firstPoint.Y);
                _rec.Height = dy;
            }
            else
            {
                Canvas.SetTop(_rec, pos.Y);
                _rec.Height = -dy;
            }
        }

        /// <summary>
        /// Clearing the flag first stops later moves from resizing, even when no rectangle was ever
        /// made; _rec itself is not set to null.
        /// </summary>
        private void DeleteRec()
        {
            _isMoseLeftButtonDown = false;
            if (_rec == null)
                return;
            _rec.Visibility = Visibility.Collapsed;
            LayoutRoot.Children.Clear();
        }

        private void LayoutRoot_OnMouseLeave(object sender, MouseEventArgs e)
        {
            DeleteRec();
        }
    }

    /// <summary>
    /// Both points are in LayoutRoot coordinates and are not ordered into top-left and
    /// bottom-right.
    /// </summary>
    public class RectangleSrawnEventArgs : EventArgs
    {
        public Point P1;
        public Point P2;
       
    }
}

/*
 * A grid cell that hosts one control and lets the user drag it with the left mouse button. Mouse
 * down arms the drag and captures the mouse. The first move shrinks and fades the cell and raises
 * StartDragging, and later moves translate it. Mouse up or loss of capture ends the drag: it
 * raises Moved and resets the transforms, opacity and z-order. A drag is allowed only while the
 * hosted ChannelContainer has a Description. Corner1, Corner2 and Center are set from outside and
 * are used for hit tests and for the drag offset.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CameraView.Brirarel;

namespace CameraView.Grids
{
    public partial class DraggableGridItem : INotifyPropertyChanged
    {
        private bool _canDrag;
        /// <summary>
        /// Mouse down sets this field directly, without a notification; the Dragging setter raises
        /// PropertyChanged when the first move happens.
        /// </summary>
        private bool _dragging;
        /// <summary>
        /// Set on the first move to tell the setup step apart from later moves that translate the
        /// cell.
        /// </summary>
        private bool _scaled;

        /// <summary>
        /// ContainsPoint treats Corner1 as the minimum corner and Corner2 as the maximum corner.
        /// Center is used with Corner1 to offset the drag.
        /// </summary>
        public Point Corner1, Corner2, Center;
        public event EventHandler StartDragging;

        public DraggableGridItem()
        {
            InitializeComponent();
        }

        public void AddChild(UserControl uc)
        {
            LayoutRoot.Children.Add(uc);
            
            var cc = uc as ChannelContainer;
            if (cc == null)
            {
                return;
            }

            // Only a ChannelContainer child affects CanDrag; for any other child it keeps its
            // previous value. The subscription keeps CanDrag in step with later Description
            // changes.
            CanDrag = cc.Description != null;
            cc.PropertyChanged += cc_PropertyChanged;
        }

        private void cc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var cc = sender as ChannelContainer;
            if (cc == null)
            {
                return;
            }

            // The literal must match the property name that ChannelContainer raises.
            if (e.PropertyName == "Description")
            {
                CanDrag = cc.Description != null;
            }
        }

        public UIElementCollection GetChildren()
        {
            return LayoutRoot.Children;
        }

        public bool CanDrag
        {
            get { return _canDrag; }
            set
            {
                _canDrag = value;
                OnPropertyChanged("CanDrag");
            }
        }

        public bool Dragging 
        { 
          get { return _dragging; }
          set
          {
              _dragging = value;
              OnPropertyChanged("Dragging");
          }
        }

        public event EventHandler Moved;

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            StopDragging(sender);
        }

        private void StopDragging(object sender)
        {
            var ui = sender as Grid;
            if (ui != null)
            {
                ui.ReleaseMouseCapture();
            }

            // Mouse up and lost capture both end up here, and this check means only the first call
            // raises Moved. Dragging reads the same field that mouse down sets, so a press and
            // release without any movement also reaches Moved.
            if (!Dragging)
            {
                return;
            }

            Dragging = false;

            // Raised before the transforms are reset, so handlers still see the item at its
            // dragged position.
            if (Moved != null)
            {
                Moved(this, new EventArgs());
            }

            LocalTranslateTransform.X = 0;
            LocalTranslateTransform.Y = 0;

            LocalScaleTransform.ScaleX = 1;
            LocalScaleTransform.ScaleY = 1;

            Opacity = 1;

            _scaled = false;

            // Returns to normal stacking after mouse down raised the item to 1000 to draw it above
            // its siblings.
            Canvas.SetZIndex(this, 0);
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragging)
            {                
                MoveUserControl(e);
            }
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ClickCount 1 keeps a double click from starting a drag.
            if (e.ClickCount == 1 && CanDrag)
            {
                _dragging = true;

                var ui = sender as Grid;
                if (ui != null)
                {
                    ui.CaptureMouse();
                }

                Canvas.SetZIndex(this, 1000);
            }     
        }

        private void MoveUserControl(MouseEventArgs e)
        {
            // The first move only prepares the drag visuals; the position starts changing from the
            // second move on.
            if (!_scaled)
            {
                Dragging = true;
                _scaled = true;       


                var children = GetChildren();
                // These early returns leave _scaled true but skip the scaling and StartDragging.
                if (children.Count == 0)
                {
                    return;
                }      

                  var child = children[0] as ChannelContainer;
                  if (child == null)
                  {
                      return;
                  }

                  child.Selected = false;        

                  
                  // Example: a cell that spans 2 columns and 1 row gets ScaleX 0.5 and ScaleY 1,
                  // which shrinks it to one-cell size.
                  LocalScaleTransform.ScaleX = 1.0 / Grid.GetColumnSpan(this);
                  LocalScaleTransform.ScaleY = 1.0 / Grid.GetRowSpan(this);

                  Opacity = 0.5;

                if (StartDragging != null)
                {
                    StartDragging(this, new EventArgs());
                }
                return;
            }

            var pos = e.GetPosition(MainGrid);
                
            // The current translation is kept and the offset is added to it. Example: with
            // Center.X − Corner1.X = 100, a pointer at X 130 and translation 0, X becomes 30.
            var x = LocalTranslateTransform.X + pos.X - (Center.X - Corner1.X);
            var y = LocalTranslateTransform.Y + pos.Y - (Center.Y - Corner1.Y);

            LocalTranslateTransform.X = x;
            LocalTranslateTransform.Y = y;
        }

        public bool ContainsPoint(Point point)
        {
            // Both bounds are inclusive, so a point on a shared edge matches both neighbouring
            // cells.
            if (Corner1.X <= point.X && point.X <= Corner2.X)
            {
                if (Corner1.Y <= point.Y && point.Y <= Corner2.Y)
                {
                    return true;
                }
            }
            return false;
        }

        private void ChannelContainer_OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            StopDragging(sender);            
        }

        # region INPC

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        # endregion
    }
}

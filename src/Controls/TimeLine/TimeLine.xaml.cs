/*
 * A WPF timeline control that maps a visible time window onto the length of DrawingPanel and draws
 * hour markers, merged archive-fragment bars, a hover pointer and a current-time marker on it.
 * Dragging pans the window, the wheel zooms it, and a click without movement raises TimeSelected.
 * After each pan or zoom, RequestUpdateFragments may raise UpdateBuonds with a padded range. It
 * then blocks further requests until the host answers through SetFragments, which merges the
 * fragments, replays any deferred request and redraws. Bounds and the current time are kept in
 * local time, while both events carry UTC.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using BrirarelLib;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Linq;

namespace CameraView.Controls.TimeLine
{
    public partial class TimeLine
    {
        /// <summary>
        /// Visible window bounds in local time, set only through SetBoundTimes; every pixel/time
        /// conversion scales by their tick difference.
        /// </summary>
        private DateTime _fromTime;
        private DateTime _toTime;
        /// <summary>
        /// Raised when UpdateBuonds fires and cleared only in SetFragments, so the host must call
        /// SetFragments or no further fragment requests go out.
        /// </summary>
        private bool _updatingBuondsInProgress;
        /// <summary>
        /// Remembers a request that arrived while another was outstanding; SetFragments replays it
        /// once.
        /// </summary>
        private volatile bool _needUpdateFragmentsAgain;
        /// <summary>
        /// Local time of the current-time marker; SetCurrentTime stores a value even when it hides
        /// the marker.
        /// </summary>
        private DateTime? _currentTime;

        /// <summary>
        /// Set by button-down and cleared by button-up, leave or lost capture.
        /// </summary>
        private bool _mouseDown;
        /// <summary>
        /// Set by any mouse move while pressed, so button-up can tell a drag from a click.
        /// </summary>
        private bool _dragging;
        /// <summary>
        /// Axis coordinate at the previous drag step; each move pans only by the difference since
        /// then.
        /// </summary>
        private double _prevMousePos;
        /// <summary>
        /// Pixel width of the shaded marker strip, the tick lines and the pointer/current-time
        /// bars.
        /// </summary>
        private const int MarkersWidth = 75;
        private readonly Brush _whiteBrush = new SolidColorBrush(Colors.White);
        private readonly SolidColorBrush _rectangleBrush;

        /// <summary>
        /// Fragments gathered from every SetFragments call, unique by Id and kept sorted;
        /// RequestUpdateFragments treats the first and last entries as the edges of the loaded
        /// range, and only Clear empties the list.
        /// </summary>
        private readonly List<ArchiveFragment> _archiveFragments = new List<ArchiveFragment>();
        
        /// <summary>
        /// Selects the axis used by GetMousePosCoord, GetElementLength, PlaceOnTimeLine and
        /// SetElementSizeOnTimeline: Y/height when true, X/width otherwise.
        /// </summary>
        private bool _isVertical = true;
        /// <summary>
        /// Left margin for strip content; DrawingPanel_OnSizeChanged resets it to ActualWidth -
        /// MarkersWidth so the strip sits against the panel's right edge.
        /// </summary>
        private double _markersLeftMargin = -50;

        /// <summary>
        /// Carries the clicked time in UTC.
        /// </summary>
        public event TimeSelectedEventHandler TimeSelected;
        /// <summary>
        /// Carries the padded UTC range that needs fragments; the answer is expected through
        /// SetFragments.
        /// </summary>
        public event UpdateBoundsEventHandler UpdateBuonds;
        
        protected virtual void OnTimeSelected(object source, TimeSelectedEventArgs args)
        {
            // Copying the delegate first means a handler removed between the check and the call
            // cannot leave a null invoke.
            TimeSelectedEventHandler handler = TimeSelected;
            if (handler != null) handler(source, args);
        }

        protected virtual void OnUpdateBuonds(object source, UpdateBoundsEventArgs args)
        {
            UpdateBoundsEventHandler handler = UpdateBuonds;
            if (handler != null) handler(source, args);
        }
    

        public TimeLine()
        {
            InitializeComponent();
            // The as cast gives null if the resource is missing or not a SolidColorBrush, and
            // fragment rectangles then have no fill.
            _rectangleBrush = Application.Current.Resources["McOrangeBrush"] as SolidColorBrush;
            Init();
        }

        /// <summary>
        /// Arranges the named parts for the chosen orientation: vertical puts start and end labels
        /// in rows 0 and 4, a 30 px LayoutGrid in row 1 and 3 px tall bars; horizontal puts labels
        /// left and right in row 1 and makes bars 3 px wide.
        /// </summary>
        private void Init()
        {
            if (_isVertical)
            {
                //TimeLine vertical location
                StartTimeGrid.SetValue(Grid.ColumnProperty, 0);
                StartTimeGrid.SetValue(Grid.RowProperty, 0);
                StartTimeGrid.Width = MarkersWidth;

                EndTimeGrid.SetValue(Grid.ColumnProperty, 0);
                EndTimeGrid.SetValue(Grid.RowProperty, 4);
                EndTimeGrid.Width = MarkersWidth;

                LayoutGrid.SetValue(Grid.ColumnProperty, 0);
                LayoutGrid.SetValue(Grid.RowProperty, 1);
                LayoutGrid.Width = 30;
                LayoutGrid.HorizontalAlignment = HorizontalAlignment.Right;

                CurrentTimeRect.Width = MarkersWidth;
                CurrentTimeRect.Margin = new Thickness(_markersLeftMargin, 0, 0, 0);
                CurrentTimeRect.Height = 3;


                PointerRect.Width = MarkersWidth;
                PointerRect.Margin = new Thickness(_markersLeftMargin, 0, 0, 0);
                PointerRect.Height = 3;


                FirstRow.Height = new GridLength(30);
                LastRow.Height = new GridLength(30);
            }
            else
            {
                //TimeLine horizontal location
                StartTimeTb.SetValue(Grid.ColumnProperty, 0);
                StartTimeTb.SetValue(Grid.RowProperty, 1);
                StartTimeTb.VerticalAlignment = VerticalAlignment.Center;
                StartTimeTb.HorizontalAlignment = HorizontalAlignment.Left;

                EndTimeTb.SetValue(Grid.ColumnProperty, 2);
                EndTimeTb.SetValue(Grid.RowProperty, 1);
                EndTimeTb.VerticalAlignment = VerticalAlignment.Center;
                EndTimeTb.HorizontalAlignment = HorizontalAlignment.Right;

                LayoutGrid.SetValue(Grid.ColumnProperty, 0);
                LayoutGrid.SetValue(Grid.ColumnSpanProperty, 3);
                LayoutGrid.SetValue(Grid.RowProperty, 0);
                LayoutGrid.Height = 30;


                CurrentTimeRect.Width = 3;
                CurrentTimeRect.Height = 30;


                PointerRect.Width = 3;
                PointerRect.Height = 30;

            }
        }

        /// <summary>
        /// Hides the hover pointer and clears _mouseDown but not _dragging, so a drag already under
        /// way goes on while capture holds.
        /// </summary>
        private void DrawingPanel_OnMouseLeave(object sender, MouseEventArgs e)
        {
            PointerGrid.Visibility = Visibility.Collapsed;
            _mouseDown = false;
        }

        /// <summary>
        /// Losing capture ends both the press and any drag.
        /// </summary>
        private void DrawingPanel_OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            PointerGrid.Visibility = Visibility.Collapsed;
            _mouseDown = false;
            _dragging = false;
        }

        private void DrawingPanel_OnMouseMove(object sender, MouseEventArgs e)
        {
            // Once dragging starts it carries on until button-up or lost capture, even if
            // _mouseDown was cleared when the pointer left the panel.
            if (_mouseDown || _dragging)
            {
                MoveTimeLine(e);
                _dragging = true;
            }

            // The hover pointer follows the mouse whether or not a button is pressed.
            MovePointer(e);
        }

        /// <summary>
        /// Capture keeps move and button-up events coming when the pointer leaves the panel; the
        /// start coordinate seeds the first drag delta.
        /// </summary>
        private void DrawingPanel_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DrawingPanel.CaptureMouse();
            _prevMousePos = GetMousePosCoord(e);
            _mouseDown = true;
            e.Handled = true;
        }

        private void DrawingPanel_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a press with no move in between counts as a click; a single move event while
            // pressed makes it a drag.
            if (!_dragging && _mouseDown)
            {
                var time = GetTime(GetMousePosCoord(e));
                // A result of DateTime.MinValue is treated as no time, and nothing is selected.
                if (time == DateTime.MinValue)
                    return;
                SetCurrentTime(time);
                OnTimeSelected(this, new TimeSelectedEventArgs {SelectedTime = time.ToUniversalTime()});
            }
            _dragging = false;
            _mouseDown = false;

            DrawingPanel.ReleaseMouseCapture();
        }

        private void DrawingPanel_OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel up shrinks the window to two thirds and wheel down grows it 1.5 times, both
            // around its centre: for 60 minutes, wheel up gives newDiff = (40 - 60) / 2 = -10 min,
            // so from moves 10 min later and to 10 min earlier, leaving 40 min.
            var zoomFactor = e.Delta > 0 ? 1.0/1.5 : 1.5;
            var oldTimeLength = _toTime.Ticks - _fromTime.Ticks;
            var newDiff = (long) (oldTimeLength*zoomFactor - oldTimeLength)/2;

            var fromTime = _fromTime.AddTicks(-newDiff);
            var toTime = _toTime.AddTicks(newDiff);
            var newTimeLength = toTime - fromTime;

            // Zooms that would make the window longer than 3 days or shorter than 2 minutes are
            // dropped and the window stays as it was.
            if (newTimeLength > new TimeSpan(3, 0, 0, 0))
                return;

            if (newTimeLength < new TimeSpan(0, 0, 2, 0))
                return;

            SetBoundTimes(fromTime, toTime);
            DrawElements();
            RequestUpdateFragments();
        }

        private void MoveTimeLine(MouseEventArgs e)
        {
            var currentMousePos = GetMousePosCoord(e);
            // Converts the pixel movement into a share of the panel and then into ticks of the
            // window. For a 600 px panel showing 60 min, a 60 px move is 0.1, or 6 min; the minus
            // sign shifts both bounds 6 min earlier.
            var timeLineTickLength = (currentMousePos - _prevMousePos)/GetElementLength(DrawingPanel);
            var deltaTick = -(long) ((_toTime.Ticks - _fromTime.Ticks)*timeLineTickLength);
            SetBoundTimes(_fromTime.AddTicks(deltaTick), _toTime.AddTicks(deltaTick));
            // Places the current-time marker again against the moved bounds.
            SetCurrentTime(_currentTime);
            _prevMousePos = currentMousePos;
            DrawElements();
            RequestUpdateFragments();
        }

        private void RequestUpdateFragments()
        {
            // While a request is outstanding, only a flag is set and SetFragments sends the
            // request later.
            if (_updatingBuondsInProgress)
            {
                _needUpdateFragmentsAgain = true;
                return;
            }

            // Padding of one tenth of the window, used both to test the edges and to widen the
            // requested range.
            var drawingPanelOffset = (_toTime.Ticks - _fromTime.Ticks)/10;
            if (_archiveFragments.Count > 0)
            {
                // A request is needed only if the earliest fragment starts after from+pad or the
                // latest ends before to-pad. For a 10:00–11:00 view the pad is 6 min, so a first
                // fragment at 10:10 (> 10:06) triggers one for 09:54–11:06. An empty list always
                // requests.
                bool beginningFragmentLoaded = _archiveFragments[0].FromTime.ToLocalTime() > _fromTime.AddTicks(drawingPanelOffset);
                bool endingFragmentLoaded = _archiveFragments[_archiveFragments.Count - 1].ToTime.ToLocalTime() < _toTime.AddTicks(-drawingPanelOffset);
                if (!beginningFragmentLoaded && !endingFragmentLoaded)
                    return;
            }
            
            _updatingBuondsInProgress = true;
            OnUpdateBuonds(this, new UpdateBoundsEventArgs { FromTime = _fromTime.AddTicks(-drawingPanelOffset).ToUniversalTime(), ToTime = _toTime.AddTicks(drawingPanelOffset).ToUniversalTime() });
        }

        private void MovePointer(MouseEventArgs e)
        {
            // Shows the time under the cursor as HH:mm:ss and moves the pointer there.
            var markerPosition = GetMousePosCoord(e);
            PointingTimeTb.Text = GetTime(markerPosition).ToString("HH:mm:ss");
            PointerGrid.Visibility = Visibility.Visible;
            PlaceOnTimeLine(PointerGrid, markerPosition);
        }

        public void SetFragments(FragmentsList fragmentsList)
        {
            // Each incoming fragment is compared by Id with every kept one, so fragments repeated
            // across overlapping replies are added once.
            foreach (var fragment in fragmentsList.Fragments)
            {
                if (_archiveFragments.All(a => a.Id != fragment.Id))
                    _archiveFragments.Add(fragment);
            }

            _archiveFragments.Sort();
            // Clearing the flag before the replay lets the deferred request raise UpdateBuonds at
            // once, before this reply is drawn.
            _updatingBuondsInProgress = false;

            if (_needUpdateFragmentsAgain)
            {
                _needUpdateFragmentsAgain = false;
                RequestUpdateFragments();
            }

            if (_archiveFragments == null || _archiveFragments.Count < 1)
                return;

            DrawElements();
        }

        /// <summary>
        /// Rebuilds the panel from scratch. Children.Clear also removes PointerGrid and
        /// CurrentTime, so they are added back last, which also draws them above the strip, markers
        /// and fragments.
        /// </summary>
        private void DrawElements()
        {
            DrawingPanel.Children.Clear();

            var drawingPanelSize = DrawingPanel.ActualHeight;
            var drawingPanelLayerRect = new Canvas
                                            {
                                                Height = drawingPanelSize,
                                                Width = MarkersWidth,
                                                Margin = new Thickness(_markersLeftMargin, 0, 0, 0),
                                                Background = new SolidColorBrush(Colors.Black),
                                                Opacity = 0.6,
                                            };
            DrawingPanel.Children.Add(drawingPanelLayerRect);
            DrawMarkersGrid();

            if (_archiveFragments != null && _archiveFragments.Count > 0)
            {
                DrawFragments();
            }

            DrawingPanel.Children.Add(PointerGrid);
            DrawingPanel.Children.Add(CurrentTime);
            SetCurrentTime(_currentTime);
        }

        private void DrawFragments()
        {
            // Starts as an empty rect at 0, so a first visible fragment starting below 1 px
            // extends it and any later one first adds this zero-size rect.
            var archiveRect = new Rect();

            foreach (var fragment in _archiveFragments)
            {
                // Fragments wholly outside the window are skipped.
                if (fragment.ToTime.ToLocalTime() < _fromTime || fragment.FromTime.ToLocalTime() > _toTime)
                    continue;

                var newRect = CreateRectFromFragment(fragment);

                // Fragments less than 1 px apart join one bar. For bars at 10–50 px and 50.5–80
                // px, 49.5 < 50 gives one bar from 10 to 80; a gap of 1 px or more ends the
                // current bar and starts a new one.
                if (newRect.Left - 1 < archiveRect.Right)
                {
                    archiveRect = new Rect(archiveRect.Left, 0, newRect.Right - archiveRect.Left, newRect.Height);
                }
                else
                {
                    var r = CreateRectangleFromRect(archiveRect);
                    DrawingPanel.Children.Add(r);
                    archiveRect = newRect;
                }
            }

            // The last bar is only drawn here, after the loop.
            var rectangle = CreateRectangleFromRect(archiveRect);
            DrawingPanel.Children.Add(rectangle);
        }

        /// <summary>
        /// The rect's Left gives the position and its Width the length along the axis; the cross
        /// size comes from LayoutGrid.
        /// </summary>
        private Rectangle CreateRectangleFromRect(Rect newRect)
        {
            var rectangle = new Rectangle();
            PlaceOnTimeLine(rectangle, newRect.Left);
            SetElementSizeOnTimeline(rectangle,newRect.Width);
            rectangle.Fill = _rectangleBrush;
            return rectangle;
        }

        private void DrawMarkersGrid()
        {
            var markers = GetTimeMarkers();

            foreach (var timeMarker in markers)
            {
                // Each marker time becomes a pixel offset that places both its tick line and its
                // label.
                var deltaPixels = GetDatePos(timeMarker);
                PlaceMarkerRectOnTimeLine(deltaPixels);
                PlaceMarkerTextOnTimeLine(timeMarker, deltaPixels);
            }
        }

        private void PlaceMarkerTextOnTimeLine(DateTime markerTime, double deltaPixels)
        {
            var textBlock = new TextBlock
            {
                Margin = new Thickness(_markersLeftMargin, 0, 0, 0),
                FontSize = 11,
                HorizontalAlignment = HorizontalAlignment.Left,
                Foreground = _whiteBrush,
                Text = markerTime.ToString("HH:mm"),
            };

            // With no current time this is DateTime.MinValue, whose position lies far before the
            // window, so the 15 px test below always passes.
            var currentMarkerPos = GetDatePos(_currentTime.GetValueOrDefault());
            // At midnight a date label is added too, 15 px above the time label.
            if (markerTime.Hour == 0 && markerTime.Minute == 0 && markerTime.Second == 0)
            {
                var dayCompariseTb = new TextBlock
                {
                    Margin = new Thickness(_markersLeftMargin, -15, 0, 0),
                    FontSize = 11,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Foreground = _whiteBrush,
                    Text = markerTime.ToString("dd MMM yyyy"),
                    Opacity = 0.7
                };
                PlaceOnTimeLine(dayCompariseTb, deltaPixels + 3);

                if ((deltaPixels - currentMarkerPos > 15) || (currentMarkerPos - deltaPixels > 15))
                    DrawingPanel.Children.Add(dayCompariseTb);
            }

            // Labels within 15 px of the current-time marker are left out so they don't overlap
            // its text.
            if ((deltaPixels - currentMarkerPos > 15) || (currentMarkerPos - deltaPixels > 15))
                DrawingPanel.Children.Add(textBlock);

            // Labels sit 3 px past their tick line.
            PlaceOnTimeLine(textBlock, deltaPixels + 3);
        }

        private void PlaceMarkerRectOnTimeLine(double deltaPixels)
        {
            var rect = new Rectangle
                           {
                               Margin = new Thickness(_markersLeftMargin, 0, 0, 0),
                               Height = 1,
                               Width = MarkersWidth,
                               Fill = _whiteBrush,
                               Stroke = null,
                               HorizontalAlignment = HorizontalAlignment.Stretch,
                               VerticalAlignment = VerticalAlignment.Top,
                               Opacity = 0.3,
                           };
            DrawingPanel.Children.Add(rect);
            PlaceOnTimeLine(rect, deltaPixels);
        }

        /// <summary>
        /// A null argument keeps that bound. Values become local time, and Unspecified kinds are
        /// read as UTC by ToLocalTime. Only the labels change; callers redraw themselves.
        /// </summary>
        public void SetBoundTimes(DateTime? fromTime, DateTime? toTime)
        {
            _fromTime = fromTime == null ? _fromTime : fromTime.Value.ToLocalTime();
            _toTime = toTime == null ? _toTime : toTime.Value.ToLocalTime();
            StartTimeTb.Text = _fromTime.ToString("dd MMM yyyy\nHH:mm");
            EndTimeTb.Text = _toTime.ToString("HH:mm\ndd MMM yyyy");
        }

        private Rect CreateRectFromFragment(ArchiveFragment archiveFragment)
        {
            // Rect(start, end) orders the corners, so Left and Right are the smaller and larger
            // positions.
            var start = new Point(GetDatePos(archiveFragment.FromTime.ToLocalTime()), 0);
            var end = new Point(GetDatePos(archiveFragment.ToTime.ToLocalTime()), LayoutGrid.ActualWidth);
            var rect = new Rect(start, end);

            var currentWidth = rect.Width + 1;
            var panelSize = GetElementLength(LayoutGrid);

            // Clips the bar to the panel length: on a 600 px panel, a fragment from -20 to 100 px
            // gives x 0 and width 100, and one from 580 to 650 px gives width 20. An unclipped bar
            // gets 1 px extra, and none is thinner than 1 px.
            if (rect.Left < 0 && rect.Right > panelSize)
                currentWidth = panelSize;
            else if (rect.Left < 0)
                currentWidth = rect.Right;
            else if (rect.Right > panelSize)
                currentWidth = panelSize - rect.Left;


            currentWidth = currentWidth > 1 ? currentWidth : 1;
            var xPos = rect.Left > 0 ? rect.Left : 0;

            return new Rect(xPos, 0, currentWidth, 0);
        }

        /// <summary>
        /// Linear map from time to pixels: with 10:00–11:00 on 600 px, 10:15 is 0.25 of the window,
        /// or 150 px. Times outside the window give negative values or values past the length.
        /// </summary>
        private double GetDatePos(DateTime time)
        {
            var timeLineTickLength = _toTime.Ticks - _fromTime.Ticks;
            var timeLinePosition = (double) (time.Ticks - _fromTime.Ticks)/timeLineTickLength;
            return GetElementLength(DrawingPanel)*timeLinePosition;
        }

        /// <summary>
        /// Inverse of GetDatePos: 150 px on that panel gives 10:15; positions off the panel give
        /// times outside the window.
        /// </summary>
        private DateTime GetTime(double x)
        {
            var timeLinePosition = x/GetElementLength(DrawingPanel);
            var timeLineTickLength = (long) ((_toTime.Ticks - _fromTime.Ticks)*timeLinePosition);
            return _fromTime.AddTicks(timeLineTickLength);
        }

        public void SetCurrentTime(DateTime? currentTime)
        {
            // Null is stored as a converted DateTime.MinValue rather than null.
            _currentTime = currentTime.GetValueOrDefault().ToLocalTime();

            if (!currentTime.HasValue || currentTime.Value == DateTime.MinValue)
            {
                CurrentTime.Visibility = Visibility.Collapsed;
                return;
            }

            CurrentTime.Visibility = Visibility.Visible;

            var markerPosition = GetDatePos(_currentTime.Value);
            // Off-panel times still get text and a position but stay hidden.
            if (markerPosition < 1)
            {
                CurrentTime.Visibility = Visibility.Collapsed;
            }

            if (markerPosition > GetElementLength(DrawingPanel))
            {
                CurrentTime.Visibility = Visibility.Collapsed;
            }

            CurrentTimeTb.Text = _currentTime.Value.ToString("HH:mm:ss");

            PlaceOnTimeLine(CurrentTime, markerPosition);
            return;
        }

        /// <summary>
        /// Removes every drawn element, including PointerGrid and CurrentTime, until the next
        /// DrawElements. The bounds stay, and only their labels are blanked.
        /// </summary>
        public void Clear()
        {
            if (_archiveFragments != null)
                _archiveFragments.Clear();
            DrawingPanel.Children.Clear();
            StartTimeTb.Text = "";
            EndTimeTb.Text = "";
            CurrentTime.Visibility = Visibility.Collapsed;
            PointerGrid.Visibility = Visibility.Collapsed;
            _currentTime = DateTime.MinValue;
        }

        #region StupdUglyCode

        private void DrawingPanel_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the marker strip against the panel's right edge for the new width, then
            // redraws with it.
            _markersLeftMargin = DrawingPanel.ActualWidth - MarkersWidth;
            DrawElements();
        }

        private IEnumerable<DateTime> GetTimeMarkers()
        {
            var hoursList = new List<DateTime>();
            var panelSize = GetElementLength(DrawingPanel);
            // First pixels per hour, then hours covered by 30 px. A 600 px panel showing 2 h gives
            // 300, then 0.1, and the first larger entry is 10/60, so markers fall every 10 min. If
            // no entry is larger, the step is 182 h.
            var timePerPixel = panelSize/((_toTime - _fromTime).TotalHours);
            timePerPixel = 30/timePerPixel;
            var toUseValues = new[] {5.0/60 , 10.0/60, 15.0/60 , 30.0/60, 1, 2, 3, 6, 12, 24, 48, 96 };
            var currentHour = 182.0;

            foreach (var hour in toUseValues)
            {
                if (timePerPixel < hour)
                {
                    currentHour = hour;
                    break;
                }    
            }

            var step = currentHour;
            // Steps start at midnight of the window's first day, with the same Kind, so markers
            // fall on round times; only those after _fromTime and before _toTime are kept.
            var timeCounter = new DateTime(_fromTime.Year, _fromTime.Month, _fromTime.Day, 0, 0, 0, 0, _fromTime.Kind);
            
            while (timeCounter.AddHours(step) < _toTime)
            {
                var nextHour = timeCounter.AddHours(step);
                step += currentHour;

                if (nextHour > _fromTime)
                    hoursList.Add(nextHour);
            }
            return hoursList;
        }

        
        private double GetMousePosCoord(MouseEventArgs e)
        {
            if (!_isVertical)
            {
                return e.GetPosition(DrawingPanel).X;
            }

            return e.GetPosition(DrawingPanel).Y;
        }

        
        private double GetElementLength(FrameworkElement elemrnt)
        {
            if (!_isVertical)
                return elemrnt.ActualWidth;

            return elemrnt.ActualHeight;
        }

        
        private void PlaceOnTimeLine(FrameworkElement control, double pos)
        {
            if (_isVertical)
            {
                Canvas.SetTop(control, pos);
                return;
            }

            Canvas.SetLeft(control, pos);
        }

        
        /// <summary>
        /// Sets the length along the axis; the cross size matches LayoutGrid.
        /// </summary>
        private void SetElementSizeOnTimeline(FrameworkElement control, double size)
        {
            if (_isVertical)
            {
                control.Width = LayoutGrid.ActualWidth;
                control.Height = size;
                return;
            }
            
            control.Height = LayoutGrid.ActualHeight;
            control.Width = size;
        }

        private void FrameworkElement_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The clip reaches 100 px left of the element's bounds so content shifted left by
            // negative margins stays visible.
            RectClip.Rect = new Rect(-100,0, e.NewSize.Width+100, e.NewSize.Height);
        }

        private void SwitchTimeLine_Click(object sender, RoutedEventArgs routedEventArgs)
        {
            // An Auto or Star column is collapsed to 0 px; any pixel width is restored to Auto,
            // and the arrow icon is swapped to match.
            if (TimeLineColumn.Width.IsAuto || TimeLineColumn.Width.IsStar)
            {
                TimeLineColumn.Width = new GridLength(0, GridUnitType.Pixel);
                SwitchTimeLineImage.Source = new BitmapImage(new Uri("/CameraView;component/Images/ArchiveIcons/arrow_left.png", UriKind.Relative));
            }
            else
            {
                SwitchTimeLineImage.Source = new BitmapImage(new Uri("/CameraView;component/Images/ArchiveIcons/arrow_right.png", UriKind.Relative));
                TimeLineColumn.Width = GridLength.Auto;
            }
        }

        private void SwitchTimeLine_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // Hover raises the toggle's opacity from 0.3 to 0.7.
            SwitchTimeLineGrid.Opacity = 0.7;
        }

        private void SwitchTimeLineGrid_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SwitchTimeLineGrid.Opacity = 0.3;
        }
        #endregion

    }
}

/*
 * Shows one camera channel in a Silverlight tile: it builds a frame displayer for the current
 * channel, draws queued frames on demand, and shows buffering, no-connection, recording and
 * timestamp state. Setting Description resets the tile and picks an H.264 or MJPEG displayer.
 * After that an outside caller pumps UpdatePicture, which dequeues a frame, passes it to the
 * displayer and refreshes the timestamp label. A 2-second DispatcherTimer compares
 * Environment.TickCount readings against the last frame's tick count to show the loading or
 * no-connection overlay. User actions do not switch channels, open full screen or fetch the
 * archive here; they raise ChangeChannelRequested, FullScreenRequested or ArchiveRequested and
 * leave that work to the owner.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CameraView.Controls;
using CameraView.Controls.ChannelSelection;
using CameraView.Controls.TimeLine;
using CameraView.Localization;
using BrirarelLib;
using BrirarelLib.ConfigObjects;
using BrirarelLib.Stat;
using BrirarelLib.Utils;

namespace CameraView.Brirarel
{
    public partial class ChannelContainer : INotifyPropertyChanged
    {
        /// <summary>
        /// Identifies this container rather than the channel. SwitchSound and UpdateStat pass it to
        /// the FrameChannel as the key for attaching a sound queue and for looking up the frame
        /// buffer.
        /// </summary>
        public readonly Guid Id = Guid.NewGuid();
        /// <summary>
        /// Holds the id of the last non-null Description. Setting Description to null does not
        /// clear it.
        /// </summary>
        public Guid LastChannelId;
        /// <summary>
        /// Frames waiting to be drawn. GetVideoQueue hands this queue out to producers and
        /// UpdatePicture consumes it. The Description setter clears it so no frames from the
        /// previous channel are drawn.
        /// </summary>
        private readonly FrameQueue<BrirarelLib.BrirarelManagerFiles.FrameInfo> _frameQueue = new VideoSoundQueue();
        /// <summary>
        /// Status text entries, handed out through GetEventQueue and drained one per UpdatePicture
        /// call by UpdateEvents.
        /// </summary>
        private readonly FrameQueue<string> _eventQueue = new FrameQueue<string>(10);
        /// <summary>
        /// Records the tick count of each displayed frame. UpdateStat reads its Avg, Max and Min
        /// for the debug overlay.
        /// </summary>
        private readonly TickCountFlowStatistics _frameDisplayStatistics = new TickCountFlowStatistics(5000, 5);
        /// <summary>
        /// Starts as VideoRequested whenever a channel is assigned. It moves to BufferStarted on
        /// the first frame UpdatePicture handles, but not while a one-frame archive request is
        /// active.
        /// </summary>
        private VideoStates _videoState;
        /// <summary>
        /// Lets UpdateTimestamps sync the archive panel and timeline to the first archive
        /// timestamp. It is cleared after that sync.
        /// </summary>
        public bool FirstTimeStarted = true;
        /// <summary>
        /// Environment.TickCount at the last sign of frame activity. CheckNoConnection_Tick
        /// measures silence from this value. The constructor's timer start, every handled frame,
        /// and every UpdatePicture call while the archive is paused all refresh it.
        /// </summary>
        private int _frameActivitiTickCount;
        /// <summary>
        /// Environment.TickCount at the moment a channel was assigned. It gives a new channel 30
        /// seconds of grace before the no-connection overlay may appear.
        /// </summary>
        private int _startTickCount;

        /// <summary>
        /// Playback direction used for archive requests. ArchivePanel_OnDirectionChanged updates
        /// it, and GoToArchiveTime and speed changes reuse it.
        /// </summary>
        public bool IsForward = true;

        /// <summary>
        /// Read under _lockobj by UpdatePicture as the fallback frame when the queue is empty. The
        /// Description setter and UpdateTimestamps reset it to null.
        /// </summary>
        private BrirarelLib.BrirarelManagerFiles.FrameInfo _lastFrame;

        /// <summary>
        /// Timestamp of the last displayed frame, taken from the displayer. Direction, speed and
        /// stop requests resume the archive from here, and it is part of the screenshot file name.
        /// </summary>
        private DateTime _lastTimeStamp;

        private readonly object _lockobj = new object();
        private IFrameDisplayer _frameDisplayer;

        /// <summary>
        /// Drives CheckNoConnection_Tick every 2 seconds. Stop halts it.
        /// </summary>
        private DispatcherTimer _checkNoConnectionDispatcherTimer;
        private ChannelDescription _description;

        /// <summary>
        /// Assigning a channel rebuilds the displayer and resets all per-channel state. Assigning
        /// null tears the displayer down and shows the NoChannel layout. Both paths refresh the
        /// description grid and the timestamp label, and re-hook the root click handler.
        /// </summary>
        public ChannelDescription Description
        {
            get { return _description; }
            set
            {
                // Reset all
                _description = value;
                // The old channel's pending frames and fallback frame are dropped before anything
                // else, so the new displayer never receives them.
                _lastFrame = null;
                if (_frameQueue != null) _frameQueue.Clear();

                if (_description != null)
                {
                    LastChannelId = _description.Id;
                    ChannelName = _description.Name;
                    TextDescription = _description.Description;
                    // Restarts the 30-second grace period that CheckNoConnection_Tick allows
                    // before it reports no connection.
                    _startTickCount = Environment.TickCount;
                    LiLoadIndicator.Visibility = Visibility.Visible;
                    CameraContainer.Children.Clear();

                    // Only one displayer lives in CameraContainer at a time. The old one is
                    // disposed before its replacement is created, and its control was already
                    // removed by the Children.Clear above.
                    if (_frameDisplayer != null) _frameDisplayer.Dispose();

                    _frameDisplayer = CreateFrameDisplayer(_description);
                    _frameDisplayer.SetVolume(ApplicationState.SoundVolume);
                    ActionsPanelSwitchSound.SoundSlider.Value = ApplicationState.SoundVolume;
                    var control = _frameDisplayer as UserControl;
                    CameraContainer.Children.Add(control);
                    // The new displayer takes the channel's rotation and the global volume. The
                    // sound slider is moved to that same volume so the slider and the output
                    // agree.
                    var rotationDegree = _description.GetRotationDegree();
                    _frameDisplayer.SetRotationAngle(rotationDegree);

                    // Only an H.264 displayer is subscribed to StreamNotSupported. The handler
                    // marks the description and asks for the cameras to be updated, so the stream
                    // can be requested again without H.264.
                    if (_frameDisplayer is H264Displayer)
                    {
                        _frameDisplayer.StreamNotSupported += frameDisplayer_StreamNotSupported;
                    }

                    // Shows "requesting stream" until UpdatePicture gets its first frame. At that
                    // point it switches the text to buffering.
                    _videoState = VideoStates.VideoRequested;
                    BufferStatus.Visibility = Visibility.Visible;
                    BufferStatus.Text = Localization.Localization.RequestingStreamStatusString;
                    SetVisualState(ContainerStates.Normal);
                }
                else
                {
                    ChannelName = string.Empty;
                    TextDescription = string.Empty;
                    SetVisualState(ContainerStates.NoChannel);
                    CameraContainer.Children.Clear();
                    if (_frameDisplayer != null) _frameDisplayer.Dispose();
                    _frameDisplayer = null;
                }

                ChannelDescriptionGrid.Visibility = ApplicationState.ShowChannelDescription
                    ? Visibility.Visible
                    : Visibility.Collapsed;
                // The no-connection overlay and the timestamp label are cleared for both a new
                // channel and no channel. Stale values from the previous stream therefore never
                // show.
                NoConnection.Visibility = Visibility.Collapsed;
                LblTimeStamp.Text = "";
                
                if (_frameDisplayer != null)
                {
                    _frameDisplayer.ResetZoom();
                }

                // Removing the handler before adding it keeps exactly one subscription, however
                // many times Description is set. Stop removes it again.
                Application.Current.RootVisual.MouseLeftButtonDown -= RootVisualOnMouseLeftButtonDown;
                Application.Current.RootVisual.MouseLeftButtonDown += RootVisualOnMouseLeftButtonDown;

                OnPropertyChanged(new PropertyChangedEventArgs("Description"));
            }
        }

        /// <summary>
        /// The displayer raised this because it could not play the H.264 stream. DisableH264 is set
        /// on the shared description, then the channel's ChangeId and UpdateCamerasWithDelay are
        /// called. SwitchSound uses the same pair of calls.
        /// </summary>
        void frameDisplayer_StreamNotSupported(object sender, EventArgs e)
        {
            Description.DisableH264 = true;
            ApplicationState.Brirarel.GetFrameChannel(Description.Id).ChangeId();
            ApplicationState.Brirarel.UpdateCamerasWithDelay();
        }

        /// <summary>
        /// The choice comes from the description's RequestH264. The simple-timestamps flag is
        /// passed only when the displayer is built. Toggling _useSimpleTimestamps or ArchiveMode
        /// later has no effect until the next Description assignment.
        /// </summary>
        private IFrameDisplayer CreateFrameDisplayer(ChannelDescription chd)
        {
            if (chd.RequestH264())
                return new H264Displayer(_useSimpleTimestamps || ArchiveMode);
            return new MjpegDisplay();
        }

        /// <summary>
        /// The no-connection timer is not started in the designer, so design-time rendering never
        /// runs the tick logic.
        /// </summary>
        public ChannelContainer()
        {
            InitializeComponent();
            if (!DesignerProperties.IsInDesignTool)
            {
                StartCheckNoConnectionTimer();
            }
            // Playback starts at normal speed. GoToArchiveTime and direction changes reuse this
            // value until the archive panel changes it.
            ArchiveSpeed = 1d;
        }

        private void RootVisualOnMouseLeftButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            // Clicks anywhere close the volume popup, except those on the sound panel or its
            // popup.
            var element = mouseButtonEventArgs.OriginalSource as DependencyObject;
            // Walks up from the clicked element. It stops at the sound panel or at the top of the
            // tree. When the visual parent is null, the walk falls back to the logical Parent,
            // which lets it leave popup content whose visual parent may be missing.
            while (element != null && element != ActionsPanelSwitchSound)
                element = VisualTreeHelper.GetParent(element) ?? (element is FrameworkElement ? ((FrameworkElement)element).Parent : null);
            // A null result means the walk never passed through the sound panel, so the click was
            // outside it and the popup closes.
            if (element == null)
            {
                ActionsPanelSwitchSound.SoundSliderPopUp.IsOpen = false;
            }
        }


        public event ChangeChannelRequestedEventHandler ChangeChannelRequested;

        /// <summary>
        /// This is a public delegate field, not an event. Callers assign it, and StartFullScreen
        /// and the double-click handler check it for null before they invoke it.
        /// </summary>
        public EventHandler FullScreenRequested;

        public ArchiveRequestedEventHandler ArchiveRequested;


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for bindings. Every property setter below calls it, even when the
        /// new value equals the old one.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        private bool _selected;

        /// <summary>
        /// Swaps the name grid and the no-connection overlay between the BigMargin and SmallMargin
        /// resources. Both resources must exist in this control's Resources, or the cast throws.
        /// </summary>
        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;

                if (_selected)
                {
                    ChannelNameGrid.Margin = (Thickness) Resources["BigMargin"];
                    NoConnection.Margin = (Thickness) Resources["BigMargin"];
                }
                else
                {
                    ChannelNameGrid.Margin = (Thickness) Resources["SmallMargin"];
                    NoConnection.Margin = (Thickness) Resources["SmallMargin"];
                }

                OnPropertyChanged(new PropertyChangedEventArgs("Selected"));
            }
        }

        private bool _fullScreenMode;

        public bool FullScreenMode
        {
            get { return _fullScreenMode; }
            set
            {
                _fullScreenMode = value;
                OnPropertyChanged(new PropertyChangedEventArgs("FullScreenMode"));
            }
        }

        private bool _previewnMode;

        public bool PreviewMode
        {
            get { return _previewnMode; }
            set
            {
                _previewnMode = value;
                OnPropertyChanged(new PropertyChangedEventArgs("PreviewMode"));
            }
        }


        private bool _archiveMode;

        public bool ArchiveMode
        {
            get { return _archiveMode; }
            set
            {
                _archiveMode = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ArchiveMode"));
            }
        }

        private double _archiveSpeed;

        public double ArchiveSpeed
        {
            get { return _archiveSpeed; }
            set
            {
                _archiveSpeed = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ArchiveSpeed"));
            }
        }

        private bool _archiveStoped;

        public bool ArchiveStopped
        {
            get { return _archiveStoped; }
            set
            {
                _archiveStoped = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ArchiveStopped"));
            }
        }

        /// <summary>
        /// True while the archive is asked for a single frame rather than playback. While it is
        /// set, UpdatePicture skips the buffering text, hides the loading indicators and shows the
        /// timestamp, and CheckNoConnection_Tick does nothing.
        /// </summary>
        private bool _oneFrameOnlyRequested;

        public bool OneFrameOnlyRequested
        {
            get { return _oneFrameOnlyRequested; }
            set
            {
                _oneFrameOnlyRequested = value;
                OnPropertyChanged(new PropertyChangedEventArgs("OneFrameOnlyRequested"));
            }
        }

        /// <summary>
        /// Hides the video and shows the loading indicator at once. StopAnimation reverses this
        /// through the dispatcher.
        /// </summary>
        public void StartAnimation()
        {
            CameraContainer.Visibility = Visibility.Collapsed;
            LiLoadIndicator.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Runs through Dispatcher.BeginInvoke, so the indicator may be hidden after this call
        /// returns rather than during it.
        /// </summary>
        public void StopAnimation()
        {
            Dispatcher.BeginInvoke(() =>
            {
                LiLoadIndicator.Visibility = Visibility.Collapsed;
                if (CameraContainer != null)
                    CameraContainer.Visibility = Visibility.Visible;
            });
        }

        private string _channelName;

        public string ChannelName
        {
            get { return _channelName; }
            set
            {
                _channelName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ChannelName"));
            }
        }

        private string _textDescription;

        public string TextDescription
        {
            get { return _textDescription; }
            set
            {
                _textDescription = value;
                OnPropertyChanged(new PropertyChangedEventArgs("TextDescription"));
            }
        }

        private void ContextSelectChannelMunu_Click(object sender, EventArgs eventArgs)
        {
            ShowSelectChannelWindow();
        }

        private void ContextArchiveFullScreenMenuItem_OnClick(object sender, EventArgs eventArgs)
        {
            RequestArchiveNotPlay(new ArchiveRequestedEventArgs{OneFrameOnly=true});
            if (FullScreenMode)
            {
                OneFrameOnlyRequested = true;
            }
        }

        private void ContextSoundMenuItem_Click(object sender, EventArgs eventArgs)
        {
            SwitchSound();
        }


        /// <summary>
        /// Toggles the global sound flag for this channel. It attaches or detaches this container's
        /// displayer sound queue on the FrameChannel, keyed by Id. Then it calls ChangeId, switches
        /// the displayer's player and updates both sound icons. UpdateCamerasWithDelay comes last.
        /// </summary>
        private void SwitchSound()
        {
            // The new state is the opposite of the application-wide IsSoundOn, not of anything
            // stored per container. All tiles read that same flag when they draw their icons.
            bool soundEnabled = !ApplicationState.IsSoundOn;

            FrameChannel fc = ApplicationState.Brirarel.GetFrameChannel(Description.Id);

            // Turning sound on attaches the displayer's own sound queue, so the channel feeds
            // audio straight to this tile's player.
            if (soundEnabled)
            {
                fc.AttachSoundQueue(Id, _frameDisplayer.GetSoundQueue());
            }
            else
            {
                fc.DetachSoundQueue(Id);
            }

            // ChangeId runs in both directions, after the queue is attached or detached, and
            // before UpdateCamerasWithDelay at the end.
            fc.ChangeId();
            _frameDisplayer.SwitchSound(soundEnabled);

            ApplicationState.IsSoundOn = soundEnabled;

            SoundContextMenuItemPicture.Source = soundEnabled
                                                     ? new BitmapImage(new Uri("/CameraView;component/Images/Sound/soundOn_a.png", UriKind.Relative))
                                                     : new BitmapImage(new Uri("/CameraView;component/Images/Sound/soundOff_a.png",
                                                                               UriKind.Relative));
            ActionsPanelSwitchSound.ActionsPanelSwitchSound.ImageSource = ApplicationState.IsSoundOn
                                                     ? new Uri("/CameraView;component/Images/Sound/soundOn.png", UriKind.Relative)
                                                     : new Uri("/CameraView;component/Images/Sound/soundOff.png", UriKind.Relative);
            // The volume popup opens when sound is switched on and closes when it is switched off.
            // A click outside the sound panel also closes it, through
            // RootVisualOnMouseLeftButtonDown.
            ActionsPanelSwitchSound.SoundSliderPopUp.IsOpen = soundEnabled;
            ApplicationState.Brirarel.UpdateCamerasWithDelay();
        }

        /// <summary>
        /// Opens the picker with the current channel preselected, or with Guid.Empty when no
        /// channel is shown. The result is handled in selectChannelWnd_Closed.
        /// </summary>
        private void ShowSelectChannelWindow()
        {
            var selectChannelWnd = new SelectChannelWindow(Description != null ? Description.Id : Guid.Empty);
            selectChannelWnd.Closed += selectChannelWnd_Closed;
            selectChannelWnd.Show();
        }

        /// <summary>
        /// Unsubscribes first, so each window raises at most one request. The container does not
        /// change its own Description here; it only raises ChangeChannelRequested for the owner.
        /// </summary>
        private void selectChannelWnd_Closed(object sender, EventArgs args)
        {
            var selectChannelWnd = sender as SelectChannelWindow;
            if (selectChannelWnd == null)
                return;

            selectChannelWnd.Closed -= selectChannelWnd_Closed;

            // Nothing is raised when the dialog was cancelled (DialogResult false or null), or
            // when the same channel was picked again.
            if (selectChannelWnd.DialogResult != true || (Description != null && Description.Id == selectChannelWnd.SelectedChannelId))
                return;

            if (ChangeChannelRequested != null)
                ChangeChannelRequested(this, new ChangeChannelRequestedEventArgs {ChannelId = selectChannelWnd.SelectedChannelId});
        }


        /// <summary>
        /// Fills the debug overlay with receive, buffer, display and timestamp delay figures.
        /// Display figures come from _frameDisplayStatistics and the others from this container's
        /// FrameBuffer. It does nothing unless debug info is on, a channel is set and a buffer
        /// exists for this Id. Errors are logged, not thrown.
        /// </summary>
        public void UpdateStat()
        {
            if (!ApplicationState.ShowDebugInfo || Description == null) return;

            try
            {
                FrameChannel fc = ApplicationState.Brirarel.GetFrameChannel(Description.Id);
                FrameBuffer inHistory = fc.GetBuffer(Id);
                if (inHistory == null)
                    return;


                inHistory.UpdateStat();
                // The text is refreshed only when the display statistics report actual data for
                // the 5000 window. Otherwise the overlay keeps its previous text.
                if (_frameDisplayStatistics.IsStatisticsActual(5000))
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        GridFps.Text = string.Format(
                            Localization.Localization.ReceivingStatString + " : \n" + "Avg={0:0.##} Max={1:0.##} Min={2:0.##} \n" +
                            Localization.Localization.BufferingStatString + ": \nAvg={3:0.##} Max={4:0.##} Min={5:0.##} \n" + Localization.Localization.DisplayingStatString + ": \n" + "Avg={6:0.##} Max={7:0.##} Min={8:0.##} \n" +
                            Localization.Localization.TimestampStatString + ": \nAvg={9:0.##} Max={10:0.##} Min={11:0.##} "
                            ,
                            inHistory.GetReceiveAverageDelay(), inHistory.GetReceiveMaxDelay(), inHistory.GetReceiveMinDelay(),
                            inHistory.GetBufferAverageDelay(), inHistory.GetBufferMaxDelay(), inHistory.GetBufferMinDelay(),
                            _frameDisplayStatistics.Avg, _frameDisplayStatistics.Max, _frameDisplayStatistics.Min, 
                            inHistory.GetFrameAverageDelay(), inHistory.GetFrameaxDelay(), inHistory.GetFrameMinDelay());
                    });
                }
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
            }
        }

        /// <summary>
        /// Matches the recording tags case-insensitively as plain substrings; the XML is not
        /// parsed. Text with neither tag leaves the indicator unchanged.
        /// </summary>
        private void SetInfo(string xmlInfo)
        {
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (xmlInfo.ToLower().Contains("<ArchiveRecState>Off</ArchiveRecState>".ToLower()))
                    {
                        RecordIndicator.Visibility = Visibility.Collapsed;
                    }

                    // Both checks run in order. If the text holds both an Off and an On tag, the
                    // second check wins and the indicator ends up visible.
                    if (xmlInfo.ToLower().Contains("<ArchiveRecState>On</ArchiveRecState>".ToLower()))
                    {
                        RecordIndicator.Visibility = Visibility.Visible;
                    }
                }));
        }

        /// <summary>
        /// Hands the fragments to the timeline through the dispatcher, so the timeline updates on
        /// the UI thread.
        /// </summary>
        public void GotArciveFragments(object sender, GotArchiveFragmentsEventArgs args)
        {
            Dispatcher.BeginInvoke(() => { ArchiveTimeLine.SetFragments(args.Fragments); });
        }

        public void HidePicture()
        {
            try
            {
                CameraContainer.Visibility = Visibility.Collapsed;
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
            }
        }

        /// <summary>
        /// Shows at most one frame per call. The fallback is _lastFrame; a queued frame replaces it
        /// when there is one. It also drains one status entry, updates the buffering and
        /// end-of-archive state and refreshes the timestamps. Any exception is logged, so one bad
        /// frame does not stop later calls.
        /// </summary>
        public void UpdatePicture()
        {
            try
            {
                UpdateEvents();

                BrirarelLib.BrirarelManagerFiles.FrameInfo sf;
                // Only the read of _lastFrame is locked. The queue access after it is not.
                lock (_lockobj)
                {
                    sf = _lastFrame;
                }

                // A frame is dequeued before the paused-archive check. While the archive is
                // stopped, each call still removes one queued frame and draws nothing.
                if (_frameQueue.Count > 0)
                    sf = _frameQueue.Dequeue();
                
                // While the archive is paused, the activity tick is refreshed, so the silence is
                // not counted against the connection once playback resumes.
                if (ArchiveStopped && ArchiveMode)
                {
                    _frameActivitiTickCount = Environment.TickCount;
                    return;
                }

                if (sf == null || Description == null)
                    return;

                // The buffering message replaces "requesting stream" on the first frame. It is
                // skipped for one-frame requests, which show no buffering stage.
                if (_videoState == VideoStates.VideoRequested && !OneFrameOnlyRequested)
                {
                    _videoState = VideoStates.BufferStarted;
                    BufferStatus.Visibility = Visibility.Visible;
                    BufferStatus.Text = Localization.Localization.BufferingStatusString;
                }

                _frameActivitiTickCount = Environment.TickCount;

                // An end-of-archive marker stops playback and clears the indicators before the
                // null-frame check. A marker without image data still updates the label and the
                // stopped state.
                if (sf.EndOfArchive)
                {
                    LblTimeStamp.Text = Localization.Localization.EndOfArchiveString + ": " + sf.TimeStamp.ToLocalTime().ToString("d MMMM yyyy H:mm:ss.fff");
                    ArchiveStopped = true;
                    LiLoadIndicator.Visibility = Visibility.Collapsed;
                    BufferStatus.Visibility = Visibility.Collapsed;
                }

                // Entries without image data only refresh the activity tick and, possibly, the
                // end-of-archive state.
                if (sf.Frame == null)
                {
                    return;
                }
                

                // Indicators are hidden once the displayer can show a timestamp. Until then they
                // stay up, unless a single frame was requested.
                if (_frameDisplayer.CanShowTimestamp)
                {
                    LiLoadIndicator.Visibility = Visibility.Collapsed;
                    BufferStatus.Visibility = Visibility.Collapsed;
                }

                if (OneFrameOnlyRequested)
                {
                    LiLoadIndicator.Visibility = Visibility.Collapsed;
                    BufferStatus.Visibility = Visibility.Collapsed;
                }

                NoConnection.Visibility = Visibility.Collapsed;

                if (CameraContainer != null)
                    CameraContainer.Visibility = Visibility.Visible;

                // The frame goes to the displayer first. Its display tick is recorded next, and
                // UpdateTimestamps then reads the displayer's current timestamp, which follows
                // this frame.
                _frameDisplayer.SetFrame(sf);


                _frameDisplayStatistics.Add(Environment.TickCount);

                UpdateTimestamps(_frameDisplayer.GetCurTimeStamp());

            }
            catch (Exception e)
            {
                SLogger.LogException(e);
            }
        }

        /// <summary>
        /// Stores the displayer's timestamp for later archive requests and screenshots, clears the
        /// fallback frame, and updates the archive panel, timeline and label as the mode allows.
        /// </summary>
        private void UpdateTimestamps(DateTime timeStamp)
        {
            _lastTimeStamp = timeStamp;
            if (ApplicationState.ShowDebugInfo && _frameDisplayer.CanShowTimestamp)
            {
                // The debug label uses "hh", a 12-hour hour, and shows the raw value without
                // ToLocalTime. The main label uses "H" and local time.
                GridTimeStampDebug.Text = _lastTimeStamp.ToString("yyyy.MM.dd-hh:mm:ss.fff");
            }
            _lastFrame = null;


            // The first archive frame syncs both the panel and the timeline, even if the displayer
            // cannot show a timestamp yet. After that, syncing waits for CanShowTimestamp.
            if (FirstTimeStarted && ArchiveMode)
            {
                ArchivePanel.SetTimeStamp(_lastTimeStamp);
                ArchiveTimeLine.SetCurrentTime(_lastTimeStamp.ToLocalTime());
                FirstTimeStarted = false;
            }

            // In single-frame archive mode the panel follows each shown frame, so a later resume
            // starts from the frame on screen.
            if (ArchiveMode && _frameDisplayer.CanShowTimestamp && OneFrameOnlyRequested)
            {
                ArchivePanel.SetTimeStamp(_lastTimeStamp);
            }

            // The label and timeline follow the displayer only when it can show a timestamp, or
            // when a single frame was requested. Archive mode prefixes the label with the archive
            // string.
            if (_frameDisplayer.CanShowTimestamp || OneFrameOnlyRequested)
            {
                if (ArchiveMode)
                {
                    LblTimeStamp.Text = Localization.Localization.ArchiveString + ": " + _lastTimeStamp.ToLocalTime().ToString("d MMMM yyyy H:mm:ss.fff");
                    ArchiveTimeLine.SetCurrentTime(_lastTimeStamp.ToLocalTime());
                }
                else
                {
                    LblTimeStamp.Text = _lastTimeStamp.ToLocalTime().ToString("d MMMM yyyy H:mm:ss.fff");
                }
            }
        }

        /// <summary>
        /// Takes one entry per call and forwards it to SetInfo. A null or empty entry is skipped.
        /// </summary>
        private void UpdateEvents()
        {
            string info = _eventQueue.Dequeue();
            if (!string.IsNullOrEmpty(info))
            {
                SetInfo(info);
            }
        }

        /// <summary>
        /// The queue is shared, so producers enqueue status text straight into it.
        /// </summary>
        public FrameQueue<string> GetEventQueue()
        {
            return _eventQueue;
        }

        /// <summary>
        /// Live full screen clears ArchiveMode before the layout changes, so the displayer created
        /// next uses simple timestamps only if that option is chosen.
        /// </summary>
        public void EnableFullScreenView()
        {
            ArchiveMode = false;
            FullScreenMode = true;
            SetVisualState(ContainerStates.FullScreen);
        }

        /// <summary>
        /// Setting ArchiveMode before the visual state matters. UpdatePicture and UpdateTimestamps
        /// use it at once, and CreateFrameDisplayer uses it when the next displayer is built.
        /// </summary>
        public void EnableArchiveFullScreenView()
        {
            ArchiveMode = true;
            FullScreenMode = false;
            SetVisualState(ContainerStates.Archive);
        }

        /// <summary>
        /// Changes only the preview layout. ArchiveMode and FullScreenMode keep their current
        /// values.
        /// </summary>
        public void EnablePreviewView()
        {
            SetVisualState(ContainerStates.Preview);
        }


        private void ContextHideMenuItem_Click(object sender, EventArgs eventArgs)
        {
            StopChannel();
        }

        /// <summary>
        /// Asks the owner to clear this tile by requesting Guid.Empty. The loading indicators are
        /// hidden now rather than when the owner responds.
        /// </summary>
        private void StopChannel()
        {
            LiLoadIndicator.Visibility = Visibility.Collapsed;
            BufferStatus.Visibility = Visibility.Collapsed;
            if (ChangeChannelRequested != null)
                ChangeChannelRequested(this, new ChangeChannelRequestedEventArgs {ChannelId = Guid.Empty});
        }


        private void ContextFullScreenMenuItem_Click(object sender, EventArgs eventArgs)
        {
            StartFullScreen();
        }

        /// <summary>
        /// Does nothing without a channel or a subscriber.
        /// </summary>
        private void StartFullScreen()
        {
            if (Description != null && FullScreenRequested != null)
                FullScreenRequested(this, new EventArgs());
        }


        /// <summary>
        /// Seeds the activity tick before the first tick fires, so the 2-second checks start from
        /// construction time. Creation errors are logged and leave the timer null.
        /// </summary>
        private void StartCheckNoConnectionTimer()
        {
            try
            {
                _frameActivitiTickCount = Environment.TickCount;
                // The TimeSpan arguments are days, hours, minutes and seconds, so this is 2
                // seconds.
                _checkNoConnectionDispatcherTimer = new DispatcherTimer {Interval = new TimeSpan(0, 0, 0, 2)};
                _checkNoConnectionDispatcherTimer.Tick += CheckNoConnection_Tick;
                _checkNoConnectionDispatcherTimer.Start();
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
            }
        }

        /// <summary>
        /// Does nothing while the archive is stopped or a single frame is requested, because no
        /// frames are expected then. Otherwise it compares Environment.TickCount differences, which
        /// stay correct across wraparound in unchecked int arithmetic.
        /// </summary>
        public void CheckNoConnection_Tick(object o, EventArgs sender)
        {
            if (ArchiveStopped || OneFrameOnlyRequested)
                return;
            // Example: the channel is assigned at tick 0 and the last frame arrives at 5000. At
            // tick 26000 the silence is 21000 ms, but only 26000 ms have passed since assignment,
            // so the load indicator shows. At 32000 both limits are passed and no connection is
            // shown.
            if ((Environment.TickCount - _frameActivitiTickCount > 20000) && (_description != null) && ((Environment.TickCount - _startTickCount) > 30000))
            {
                NoConnection.Visibility = Visibility.Visible;
                BufferStatus.Visibility = Visibility.Collapsed;
            }
            else if (((Environment.TickCount - _frameActivitiTickCount > 10000) && (_description != null)))
            {
                // A silence of 10 to 20 seconds, or more than 20 seconds inside the first 30
                // seconds, only brings back the load indicator. The overlay is not shown.
                LiLoadIndicator.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Starts archive playback: it raises ArchiveRequested, then clears the stopped flag and
        /// copies OneFrameOnly from args. Args without OneFrameOnly therefore switch to continuous
        /// playback. Errors are logged.
        /// </summary>
        private void RequestArchive(ArchiveRequestedEventArgs args)
        {
            try
            {
                if (Description != null && ArchiveRequested != null)
                    ArchiveRequested(this, args);
                // These flags change even when no request was raised because there is no channel
                // or no subscriber.
                ArchiveStopped = false;
                OneFrameOnlyRequested = args.OneFrameOnly;
                ArchivePanel.SetTimeStamp(args.StartTime.ToLocalTime());
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
            }
        }

        /// <summary>
        /// Returns the same queue that the Description setter clears and UpdatePicture drains.
        /// </summary>
        public FrameQueue<BrirarelLib.BrirarelManagerFiles.FrameInfo> GetVideoQueue()
        {
            return _frameQueue;
        }

        /// <summary>
        /// The queue belongs to the current displayer. A Description change replaces the displayer,
        /// so a queue fetched earlier goes with the old one.
        /// </summary>
        public FrameQueue<BrirarelLib.BrirarelManagerFiles.SoundFrameInfo> GetSoundQueue()
        {
            return _frameDisplayer.GetSoundQueue();
        }

        /// <summary>
        /// Starts the displayer's sound player, for a new displayer whose queue is attached with
        /// sound already on.
        /// </summary>
        public void PlaySound()
        {
            _frameDisplayer.SwitchSound(true);
        }

        /// <summary>
        /// Unlike RequestArchive, this leaves ArchiveStopped and OneFrameOnlyRequested unchanged.
        /// Callers set those flags themselves. It also lets the panel's time be changed.
        /// </summary>
        private void RequestArchiveNotPlay(ArchiveRequestedEventArgs args)
        {
            ArchivePanel.SetTimeStamp(args.StartTime.ToLocalTime());
            ArchivePanel.AllowChangeTime();
            if (Description != null && ArchiveRequested != null)
                ArchiveRequested(this, args);
        }

        /// <summary>
        /// Guid.Empty in ChannelId asks the owner to clear the tile. StopChannel sends it that way.
        /// </summary>
        public class ChangeChannelRequestedEventArgs : EventArgs
        {
            public Guid ChannelId = Guid.Empty;
        }

        public delegate void ChangeChannelRequestedEventHandler(object source, ChangeChannelRequestedEventArgs args);

        /// <summary>
        /// Defaults ask for forward playback at speed 1, from one minute before the args are
        /// created, in UTC. Callers such as the archive button rely on that start time.
        /// </summary>
        public class ArchiveRequestedEventArgs : EventArgs
        {
            public bool OneFrameOnly;
            public DateTime StartTime = DateTime.UtcNow.AddMinutes(-1);
            public double Speed = 1;
            public bool IsForward = true;
        }

        public delegate void ArchiveRequestedEventHandler(object source, ArchiveRequestedEventArgs args);
        
        /// <summary>
        /// Tracks only the requesting-to-buffering step of the status text.
        /// </summary>
        private enum VideoStates
        {
            VideoRequested
            ,BufferStarted
        }

        private enum ContainerStates
        {
            NoChannel
            , Normal
            , FullScreen
            , Archive
            , Preview
        }

        /// <summary>
        /// Stops the timer, unhooks the root click handler and disposes the displayer. It must be
        /// called when the tile is discarded, or the static RootVisual keeps a reference to it
        /// through the handler.
        /// </summary>
        public void Stop()
        {
            if (_checkNoConnectionDispatcherTimer != null)
            {
                _checkNoConnectionDispatcherTimer.Stop();
            }
            Application.Current.RootVisual.MouseLeftButtonDown -= RootVisualOnMouseLeftButtonDown;

            if (_frameDisplayer != null)
            {
                _frameDisplayer.ResetZoom();
                _frameDisplayer.Dispose();
            }
        }

        /// <summary>
        /// Requests clearing, then shows the select button again so an empty tile can be refilled.
        /// </summary>
        private void ActionsPanelHideChannel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StopChannel();
            BtnSelectChannel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Marks the click handled so it does not reach UserControl_MouseLeftButtonDown as well.
        /// </summary>
        private void ActionsPanelSelectChannel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BtnSelectChannel.Visibility = Visibility.Collapsed;
            ShowSelectChannelWindow();
            e.Handled = true;
        }

        private void ActionsPanelFullScreen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StartFullScreen();
            e.Handled = true;
        }

        /// <summary>
        /// Starts a one-frame archive request from the default start time. The handler sets
        /// OneFrameOnlyRequested, so the no-connection timer stays quiet.
        /// </summary>
        private void ActionsPanelArchive_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RequestArchive(new ArchiveRequestedEventArgs{IsForward=true, Speed = 1d, OneFrameOnly = true});
            e.Handled = true;
        }

        private void ActionsPanelWatch_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StartFullScreen();
            e.Handled = true;
        }

        private void ActionsPanelScreen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TakeScreenshot();
        }

        private void ContextScreenshotMenuItem_Click(object sender, EventArgs eventArgs)
        {
            TakeScreenshot();
        }

        /// <summary>
        /// Gets JPEG bytes from the displayer before showing the dialog. A null result ends the
        /// call silently. Write errors are logged.
        /// </summary>
        private void TakeScreenshot()
        {
            var saveFileDialog = new SaveFileDialog
            {
                DefaultExt = ".jpg",
                Filter = Localization.Localization.ImageFilesFilter + " (*.jpg) | *.jpg",
                FilterIndex = 1
            };
            // The dialog exists already, but it is never shown when the displayer has nothing to
            // capture.
            var bytes = _frameDisplayer.TakeScreenshot();
            if (bytes == null)
            {
                return;
            }
            // Characters a file name cannot hold are removed from the channel name. The time uses
            // "hh", a 12-hour clock.
            saveFileDialog.DefaultFileName = string.Concat(_channelName.Split('\\', '/', ':', '*', '?', '"', '<', '>', '|')).Trim() + " " + _lastTimeStamp.ToLocalTime().ToString("yyyy_MM_dd hh.mm.ss.fff") + ".jpg";
            try
            {
                // Only a confirmed dialog writes the file. Cancelling leaves no file.
                if (saveFileDialog.ShowDialog() == true)
                {
                    using (var stream = saveFileDialog.OpenFile())
                    {
                        stream.Write(bytes, 0, bytes.Length);
                        stream.Close();
                    }
                }
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
            }
        }

        /// <summary>
        /// PTZ is hidden for every state; only SetFullScreenVisualState can show it again. The
        /// debug overlays follow ShowDebugInfo for every state before the state-specific layout is
        /// applied.
        /// </summary>
        private void SetVisualState(ContainerStates state)
        {
            PtzControl.Visibility = Visibility.Collapsed;

            if (ApplicationState.ShowDebugInfo)
            {
                GridFps.Visibility = Visibility.Visible;
                GridTimeStampDebug.Visibility = Visibility.Visible;
            } else
            {
                GridFps.Visibility = Visibility.Collapsed;
                GridTimeStampDebug.Visibility = Visibility.Collapsed;
            }

            // Normal, Archive and FullScreen read _description, so they need a channel. The
            // Description setter only calls Normal when the value is not null.
            if (state == ContainerStates.Normal)
            {
                SetNormalVisualState();
            }
            else if (state == ContainerStates.NoChannel)
            {
                SetNoChannelVisualState();
            }
            else if (state == ContainerStates.Archive)
            {
                SetArchiveVisualState();
            }
            else if (state == ContainerStates.FullScreen)
            {
                SetFullScreenVisualState();
            }
            else if (state == ContainerStates.Preview)
            {
                // Preview changes only the context menu and the select button, and calls no
                // VisualStateManager state. Action panel visibility stays as the previous state
                // left it.
                ContextMenu.IsEnabled = false;
                ContextMenu.Visibility = Visibility.Collapsed;
                BtnSelectChannel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Live tile layout: hide, full screen, select and archive actions are shown. The sound
        /// controls are hidden, so sound can only be switched in archive or full-screen views.
        /// </summary>
        private void SetNormalVisualState()
        {
            VisualStateManager.GoToState(this, "Normal", false);
            BtnSelectChannel.Visibility = Visibility.Collapsed;
            ActionsPanelHideChannel.Visibility = Visibility.Visible;
            ActionsPanelFullScreen.Visibility = Visibility.Visible;
            ActionsPanelArchive.Visibility = Visibility.Visible;
            ActionsPanelSelectChannel.Visibility = Visibility.Visible;
            ActionsPanelWatch.Visibility = Visibility.Collapsed;

            // The archive needs both flags. Example: archiving on but not allowed for this user
            // gives false, so the menu item is disabled and the archive button is hidden.
            bool archiveAllowed = _description.IsArchivingEnabled && _description.AllowedArchive;
            ContextHideMenuItem.Visibility = Visibility.Visible;
            ContextHideSeparator.Visibility = Visibility.Visible;
            ContextFullScreenMenuItem.Visibility = Visibility.Visible;
            ContextArchiveFullScreenMenuItem.Visibility = Visibility.Visible;
            ContextSelectChannelMenuItem.Visibility = Visibility.Visible;
            ContextSelectChannelSeparator.Visibility = Visibility.Visible;
            ContextScreenshotMenuItem.Visibility = Visibility.Visible;

            ContextArchiveFullScreenMenuItem.IsEnabled = archiveAllowed;
            VisualStateManager.GoToState(ContextArchiveFullScreenMenuItem, archiveAllowed ? "Normal" : "Disabled", true);

            ContextSoundMenuItem.Visibility = Visibility.Collapsed;

            // This overrides the Visible set a few lines earlier.
            ActionsPanelArchive.Visibility = archiveAllowed ? Visibility.Visible : Visibility.Collapsed;
            ActionsPanelSwitchSound.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Empty-tile layout: only channel selection stays available, and the buffering and
        /// recording indicators are hidden too.
        /// </summary>
        private void SetNoChannelVisualState()
        {
            VisualStateManager.GoToState(this, "NoChannel", false);
            ActionsPanelHideChannel.Visibility = Visibility.Collapsed;
            ActionsPanelFullScreen.Visibility = Visibility.Collapsed;
            ActionsPanelArchive.Visibility = Visibility.Collapsed;
            ActionsPanelSelectChannel.Visibility = Visibility.Visible;
            ActionsPanelWatch.Visibility = Visibility.Collapsed;
            BufferStatus.Visibility = Visibility.Collapsed;
            RecordIndicator.Visibility = Visibility.Collapsed;
            ActionsPanelSwitchSound.Visibility = Visibility.Collapsed;

            ContextHideMenuItem.Visibility = Visibility.Collapsed;
            ContextHideSeparator.Visibility = Visibility.Collapsed;
            ContextFullScreenMenuItem.Visibility = Visibility.Collapsed;
            ContextArchiveFullScreenMenuItem.Visibility = Visibility.Collapsed;
            ContextSelectChannelMenuItem.Visibility = Visibility.Visible;
            ContextSelectChannelSeparator.Visibility = Visibility.Visible;
            ContextScreenshotMenuItem.Visibility = Visibility.Collapsed;
            ContextSoundMenuItem.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Archive playback layout: the live-only actions are hidden, and watch, screenshot and the
        /// timeline are shown. Sound controls need the sound-archiving and sound flags on the
        /// description, and the user group's CanReceiveSound being true.
        /// </summary>
        private void SetArchiveVisualState()
        {
            VisualStateManager.GoToState(this, "Archive", true);
            ChannelNameGrid.FontSize = 16;
            BtnSelectChannel.Visibility = Visibility.Collapsed;
            ActionsPanelHideChannel.Visibility = Visibility.Collapsed;
            ActionsPanelFullScreen.Visibility = Visibility.Collapsed;
            ActionsPanelArchive.Visibility = Visibility.Collapsed;
            ActionsPanelSelectChannel.Visibility = Visibility.Collapsed;
            ActionsPanelWatch.Visibility = Visibility.Visible;
            ActionsScreenshot.Visibility = Visibility.Visible;
            ArchiveTimeLine.Visibility = Visibility.Visible;
            RecordIndicator.Visibility = Visibility.Collapsed;

            // if archiving is enabled we could have sound for this camera
            bool soundExists = ( _description.IsSoundArchivingEnabled && _description.IsSoundOn && ApplicationState.Brirarel.ServerConfig.UserGroup.CanReceiveSound == true);

            ContextHideMenuItem.Visibility = Visibility.Collapsed;
            ContextHideSeparator.Visibility = Visibility.Collapsed;
            ContextFullScreenMenuItem.Visibility = Visibility.Collapsed;
            ContextArchiveFullScreenMenuItem.Visibility = Visibility.Collapsed;
            ContextSelectChannelMenuItem.Visibility = Visibility.Collapsed;
            ContextSelectChannelSeparator.Visibility = Visibility.Collapsed;
            ContextWatchFullScreenMenuItem.Visibility = Visibility.Visible;
            ContextScreenshotMenuItem.Visibility = Visibility.Visible;
            ContextSoundMenuItem.Visibility = Visibility.Visible;
            // CanReceiveSound is compared to true, so a null value counts as no sound. When sound
            // is unavailable the menu item stays visible but disabled, with the off icon.
            if (soundExists)
            {
                ContextSoundMenuItem.IsEnabled = true;
                VisualStateManager.GoToState(ContextSoundMenuItem, "Normal", true);
                SoundContextMenuItemPicture.Source = ApplicationState.IsSoundOn
                                                         ? new BitmapImage(new Uri("/CameraView;component/Images/Sound/soundOn_a.png", UriKind.Relative))
                                                         : new BitmapImage(new Uri("/CameraView;component/Images/Sound/soundOff_a.png", UriKind.Relative));
            }
            else
            {
                ContextSoundMenuItem.IsEnabled = false;
                VisualStateManager.GoToState(ContextSoundMenuItem, "Disabled", true);
                SoundContextMenuItemPicture.Source = new BitmapImage(new Uri("/CameraView;component/Images/Sound/soundOff_a.png", UriKind.Relative));
            }

            if (soundExists)
            {
                ActionsPanelSwitchSound.Visibility = Visibility.Visible;
                ActionsPanelSwitchSound.ActionsPanelSwitchSound.ImageSource = ApplicationState.IsSoundOn
                                                                                  ? new Uri("/CameraView;component/Images/Sound/soundOn.png", UriKind.Relative)
                                                                                  : new Uri("/CameraView;component/Images/Sound/soundOff.png", UriKind.Relative);
            }
            else
            {
                ActionsPanelSwitchSound.Visibility = Visibility.Collapsed;
            }
            
        }

        /// <summary>
        /// Live full-screen layout: it adds archive access, screenshot, optional PTZ and sound, and
        /// clears the timeline left from archive mode.
        /// </summary>
        private void SetFullScreenVisualState()
        {
            VisualStateManager.GoToState(this, "FullScreen", false);
            ChannelNameGrid.FontSize = 16;
            BtnSelectChannel.Visibility = Visibility.Collapsed;
            ActionsPanelHideChannel.Visibility = Visibility.Collapsed;
            ActionsPanelFullScreen.Visibility = Visibility.Collapsed;
            ActionsPanelArchive.Visibility = Visibility.Visible;
            ActionsPanelSelectChannel.Visibility = Visibility.Collapsed;
            ActionsPanelWatch.Visibility = Visibility.Collapsed;
            ActionsScreenshot.Visibility = Visibility.Visible;
            ArchiveTimeLine.Visibility = Visibility.Collapsed;
            // The timeline is emptied so fragments from an earlier archive session do not show
            // next time.
            ArchiveTimeLine.Clear();

            bool archiveAllowed = _description.IsArchivingEnabled && _description.AllowedArchive;
            ActionsPanelArchive.Visibility = archiveAllowed ? Visibility.Visible : Visibility.Collapsed;

            // A null CanPTZ counts as false. When PTZ is on, the control gets this channel's
            // requester and the presets menu item is shown.
            bool isPtzOn = Description.IsPtzOn && ApplicationState.Brirarel.ServerConfig.UserGroup.CanPTZ.GetValueOrDefault();
            if (isPtzOn)
            {
                PtzControl.Visibility = Visibility.Visible;
                PtzControl.SetPtzRequester(ApplicationState.Brirarel.GetPtzRequester(Description.Id));
            }

            //if sound exists this camera
            bool soundExists = (_description.IsSoundOn && ApplicationState.Brirarel.ServerConfig.UserGroup.CanReceiveSound == true);
            // Unlike archive mode, live sound needs only the description's IsSoundOn and the user
            // group's CanReceiveSound.
            if (soundExists)
            {
                ActionsPanelSwitchSound.Visibility = Visibility.Visible;
                ActionsPanelSwitchSound.ActionsPanelSwitchSound.ImageSource = ApplicationState.IsSoundOn
                    ? new Uri("/CameraView;component/Images/Sound/soundOn.png", UriKind.Relative)
                    : new Uri("/CameraView;component/Images/Sound/soundOff.png", UriKind.Relative);
            } else
            {
                ActionsPanelSwitchSound.Visibility = Visibility.Collapsed;
            }
            
            ContextHideMenuItem.Visibility = Visibility.Collapsed;
            ContextHideSeparator.Visibility = Visibility.Collapsed;
            ContextFullScreenMenuItem.Visibility = Visibility.Collapsed;
            ContextArchiveFullScreenMenuItem.Visibility = Visibility.Visible;

            ContextSelectChannelMenuItem.Visibility = Visibility.Collapsed;
            ContextSelectChannelSeparator.Visibility = Visibility.Collapsed;
            ContextWatchFullScreenMenuItem.Visibility = Visibility.Collapsed;
            ContextScreenshotMenuItem.Visibility = Visibility.Visible;

            if (archiveAllowed)
            {
                ContextArchiveFullScreenMenuItem.IsEnabled = true;
                VisualStateManager.GoToState(ContextArchiveFullScreenMenuItem, "Normal", true);
            }
            else
            {
                ContextArchiveFullScreenMenuItem.IsEnabled = false;
                VisualStateManager.GoToState(ContextArchiveFullScreenMenuItem, "Disabled", true);
            }

            ContextSoundMenuItem.Visibility = Visibility.Visible;
            if (soundExists)
            {
                ContextSoundMenuItem.IsEnabled = true;
                VisualStateManager.GoToState(ContextSoundMenuItem, "Normal", true);
                SoundContextMenuItemPicture.Source = ApplicationState.IsSoundOn
                                                         ? new BitmapImage(new Uri("/CameraView;component/Images/Sound/soundOn_a.png", UriKind.Relative))
                                                         : new BitmapImage(new Uri("/CameraView;component/Images/Sound/soundOff_a.png",
                                                                                   UriKind.Relative));
            }
            else
            {
                ContextSoundMenuItem.IsEnabled = false;
                VisualStateManager.GoToState(ContextSoundMenuItem, "Disabled", true);
                SoundContextMenuItemPicture.Source = new BitmapImage(new Uri("/CameraView;component/Images/Sound/soundOff_a.png",
                                                                             UriKind.Relative));
            }

            ContextPtzPresetsMenuItem.Visibility = isPtzOn ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Marks the click handled so clicks on the action panel do not reach
        /// UserControl_MouseLeftButtonDown, which would open full screen or move PTZ.
        /// </summary>
        private void ActionsPanelGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The select button appears on hover only for an empty tile outside preview.
        /// UserControl_MouseLeave hides it again.
        /// </summary>
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Description == null && !PreviewMode)
                BtnSelectChannel.Visibility = Visibility.Visible;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Description == null)
                BtnSelectChannel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A double click opens full screen, except in archive mode. A single click with PTZ
        /// visible aims the camera at the clicked point.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
            {
                if (Description != null && FullScreenRequested != null && !ArchiveMode)
                    FullScreenRequested(this, new EventArgs());
            } 
            else if(e.ClickCount == 1 && PtzControl.Visibility == Visibility.Visible)
            {
                // The position is taken relative to the video control, not the whole tile, so the
                // overlays and margins do not shift the target.
                FrameworkElement vControl = _frameDisplayer.GetVideoControl();
                Point p = e.GetPosition(vControl);
                // Converts to fractions of the control's size. Example: (320, 120) on a 640×480
                // control gives (0.5, 0.25). There is no clamping here.
                double x = p.X/vControl.ActualWidth;
                double y = p.Y/vControl.ActualHeight;

                PtzControl.MoveTo(x, y);
            }
        }

        private void ArchiveTimeLine_OnTimeSelected(object source, TimeSelectedEventArgs args)
        {
            GoToArchiveTime(args.SelectedTime);
        }

        /// <summary>
        /// Asks for one frame at the chosen time and keeps the current speed and direction. The
        /// flags are set here because RequestArchiveNotPlay leaves them alone.
        /// </summary>
        private void GoToArchiveTime(DateTime time)
        {
            OneFrameOnlyRequested = true;
            ArchiveStopped = false;
            RequestArchiveNotPlay(new ArchiveRequestedEventArgs
            {
                Speed = _archiveSpeed,
                IsForward = IsForward,
                StartTime = time,
                OneFrameOnly = true,
            });
        }

        /// <summary>
        /// Keeps the clip rectangle the same size as the container, so zoomed or rotated video is
        /// not drawn outside the tile.
        /// </summary>
        private void ClipContainer_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ClipBounds.Rect = new Rect(0.0, 0.0, e.NewSize.Width, e.NewSize.Height);
        }

        private void ActionsPanelSwitchSound_OnSoundSwitched(object sender, EventArgs e)
        {
            SwitchSound();
        }

        /// <summary>
        /// Volume changes go to the current displayer only. The global ApplicationState.SoundVolume
        /// that a new displayer starts with is not changed here.
        /// </summary>
        private void ActionsPanelSwitchSound_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_frameDisplayer != null)
                _frameDisplayer.SetVolume(e.NewValue);
        }

        /// <summary>
        /// Resumes from the last shown timestamp in the new direction. OneFrameOnly is left at
        /// false, so RequestArchive also clears OneFrameOnlyRequested and ArchiveStopped.
        /// </summary>
        private void ArchivePanel_OnDirectionChanged(object sender, ArchiveDirectionChangedEventArgs e)
        {
            IsForward = e.IsForward;
            RequestArchive(new ArchiveRequestedEventArgs
            {
                Speed = _archiveSpeed,
                IsForward = IsForward,
                StartTime = _lastTimeStamp,
            });
        }

        /// <summary>
        /// Sets the stopped state before the request, so UpdatePicture pauses at once. The request
        /// sends speed 0 from the last shown timestamp.
        /// </summary>
        private void ArchivePanel_OnStopped(object sender, EventArgs e)
        {
            OneFrameOnlyRequested = false;
            ArchiveStopped = true;
            RequestArchiveNotPlay(new ArchiveRequestedEventArgs
            {
                Speed = 0.0,
                StartTime = _lastTimeStamp
            });
        }

        private void ArchivePanel_OnGoToTime(object sender, ArchiveGoToTimeEventArgs e)
        {
            GoToArchiveTime(e.SelectedTime);
        }

        /// <summary>
        /// The new speed is always stored. A request is sent only while continuous playback runs;
        /// otherwise the next GoToArchiveTime or direction change uses the stored speed.
        /// </summary>
        private void ArchivePanel_OnSpeedChanged(object sender, ArchiveSpeedChangedEventArgs e)
        {
            ArchiveSpeed = e.Speed;
            if (!ArchiveStopped && !OneFrameOnlyRequested)
            {
                RequestArchive(new ArchiveRequestedEventArgs
                {
                    Speed = _archiveSpeed,
                    IsForward = IsForward,
                    StartTime = _lastTimeStamp,
                });
            }
        }

        private void ContextShowPtzPresetsMenuItem_Click(object sender, RoutedEventArgs routedEventArgs)
        {
            PtzControl.ShowPresetsPopup(MainPage.LastMousePos);
        }

        /// <summary>
        /// Read only by CreateFrameDisplayer, which ORs it with ArchiveMode. A change applies to
        /// the next displayer built.
        /// </summary>
        private bool _useSimpleTimestamps;

        private void SimpleTimestamps_Click(object sender, RoutedEventArgs e)
        {
            _useSimpleTimestamps = true;
        }

        private void CorrectedTimestamps_Click(object sender, RoutedEventArgs e)
        {
            _useSimpleTimestamps = false;
        }
    }
}

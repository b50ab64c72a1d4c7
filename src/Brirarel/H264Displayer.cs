/*
 * Shows a camera channel that starts with MJPEG frames in an image and switches to H.264 playback
 * in a media element once that playback begins to advance. SetFrame sends each frame by its type:
 * JPEG frames are drawn directly, and H.264 frames go to the stream source only after a frame
 * whose first NAL unit has type 7 (a sequence parameter set). That frame also supplies the
 * resolution, and a resolution that is too large raises StreamNotSupported. A 50 ms timer shows
 * "Buffering" until the media element's Position first moves off zero. If playback has not started
 * ten seconds after the first type 7 frame, and 100 frames have been sent, the timer raises
 * StreamNotSupported. Later Position changes dequeue one timestamp each.
 */
using CameraView.Controls;
using CameraView.Localization;
using ImageTools;
using BrirarelLib;
using BrirarelLib.BrirarelManagerFiles;
using BrirarelLib.Sound;
using BrirarelLib.Utils;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CameraView.Brirarel
{
    public partial class H264Displayer : UserControl, IFrameDisplayer, IDisposable
    {
        /// <summary>
        /// Receives H.264 frames from SetH264Frame and gives back one timestamp per position change
        /// in listener_ValueChanged.
        /// </summary>
        private readonly H264MediaStreamSource _h264VideoSource;
        private readonly BrirarelAudioMediaStreamSource _audioSource = new BrirarelAudioMediaStreamSource();

        /// <summary>
        /// Set once by listener_ValueChanged; from then on SetFrame ignores MJPEG frames and
        /// GetStretch uses the H.264 dimensions.
        /// </summary>
        private volatile bool _startedDisplaying;
        private volatile bool _canShowTimestamp;

        /// <summary>
        /// Milliseconds from the first type 7 frame to the first position change; zero until
        /// playback starts.
        /// </summary>
        private int _delay;

        private readonly System.Windows.Threading.DispatcherTimer _displayStatusChecktimer
            = new System.Windows.Threading.DispatcherTimer();

        private ApplicationState.RatioSettings _ratio;

        private BitmapImage _lastJpeg;

        public event EventHandler StreamNotSupported;

        private volatile bool _receivedIFrame;
        private volatile bool _cantDecodeH264;

        /// <summary>
        /// Number of H.264 frames sent to the source, capped at MaxMediaElementFrameBuffer; the
        /// fallback check in the timer needs it at the cap.
        /// </summary>
        private int _h264StartFrameCount;
        /// <summary>
        /// Environment.TickCount when the first type 7 frame arrived; the start of the fallback
        /// timeout.
        /// </summary>
        private int _firstInitInfoReceivedTick;

        /// <summary>
        /// Upper limit on width*height: 1920x1080 = 2073600 is accepted, 2048x1536 = 3145728 is
        /// refused.
        /// </summary>
        private const double MaxResolution = 2202009.6;
        private const int MaxFrameDisplayTimeoutMs = 10000;
        private const int MaxMediaElementFrameBuffer = 100;
          
        public H264Displayer(bool useSimpleTimestamps)
        {
            InitializeComponent();
            
            _h264VideoSource = new H264MediaStreamSource(useSimpleTimestamps);

            VideoDisplay.Stop();

            // Watches VideoDisplay.Position; each change runs listener_ValueChanged, which is how
            // the start of playback is detected.
            _listener = DependencyPropertyChangedListener.Create(
                VideoDisplay, "Position");

            _listener.ValueChanged += listener_ValueChanged;

            _displayStatusChecktimer.Interval = TimeSpan.FromMilliseconds(50);
            _displayStatusChecktimer.Tick += DisplayStatusChecktimerTick;
            _displayStatusChecktimer.Start();

            _audioSource.BufferLength = 1000;

            VideoDisplay.SetSource(_h264VideoSource);
            // TimeSpan(long) counts 100 ns ticks, so 10 ticks is one microsecond of buffering.
            VideoDisplay.BufferingTime = new TimeSpan(10);

            // No frame has arrived yet, so this changes Stretch only when the ratio setting is
            // Fill or Uniform.
            AdjustRatio();

            if (ApplicationState.ShowDebugInfo)
            {
                StateGrid.Visibility = Visibility.Visible;
                DebugGrid.Visibility = Visibility.Visible;
            }

            SoundPlayer.SetSource(_audioSource);
            // Zero buffering for audio.
            SoundPlayer.BufferingTime = new TimeSpan(0);
            
        }

        DateTime _timeStamp;
        public DateTime GetCurTimeStamp()
        {
            return _timeStamp;
        }

        private int _videoWidth;
        private int _videoHeight;
        private FrameInfo _lastFrame;
        private int _rotationAngle;
        private readonly DependencyPropertyChangedListener _listener;

        public void SetRotationAngle(int angle)
        {
            _rotationAngle = angle;
        }
        /// <summary>
        /// Scales multiply, so repeated calls add up: two calls with 2.0 give a scale of 4.0. Only
        /// the center is replaced.
        /// </summary>
        public void Zoom(Point center, double scaleX, double scaleY)
        {
            ZoomScale.CenterX = center.X;
            ZoomScale.CenterY = center.Y;

            ZoomScale.ScaleX *= scaleX;
            ZoomScale.ScaleY *= scaleY;
        }
        public ScaleTransform GetScaleTransform()
        {
            return ZoomScale;
        }
        public void ResetZoom()
        {
            ZoomScale.ScaleX = 1.0;
            ZoomScale.ScaleY = 1.0;
            ZoomScale.CenterX = 0;
            ZoomScale.CenterY = 0;
        }

        public void SwitchSound(bool soundOn)
        {
            if (soundOn) SoundPlayer.Play();
            else SoundPlayer.Stop();
        }
        public void SetVolume(double volume)
        {
            SoundPlayer.Volume = volume;
        }
        /// <summary>
        /// An MJPEG last frame is returned as its raw bytes. Otherwise the current VideoDisplay
        /// content is rendered and encoded as JPEG. Any exception yields null.
        /// </summary>
        public byte[] TakeScreenshot()
        {
            try
            {
                if(_lastFrame != null && _lastFrame.IsMjpegFrame()) return _lastFrame.Frame;
                var bitmapImageFromVideo = new WriteableBitmap(VideoDisplay, new TranslateTransform());
                var encoder = new ImageTools.IO.Jpeg.JpegEncoder();
                var image = bitmapImageFromVideo.ToImage();
                using (var ms = new MemoryStream())
                {
                    encoder.Encode(image, ms);
                    return ms.ToArray();
                }
                
            }
            catch (Exception)
            {
                return null;
            }
        }

        public FrameworkElement GetVideoControl()
        {
            return VideoDisplay;
        }
        
        /// <summary>
        /// Rotates about the container center. For any angle except 0 and 180 it also rescales.
        /// With Fill in a 400x300 container, scale = 0.75, so ScaleX ≈ 1.333 and ScaleY = 0.75.
        /// With Uniform and 1280x720 video, both are 0.5625.
        /// </summary>
        private void SetRotation()
        {
            if (_rotationAngle == 0) return;

            var containerWidth = ChannelContainerManager.FindWidth(this);
            var containerHeight = ChannelContainerManager.FindHeight(this);

            // The container has not been laid out yet; rotation is retried on the next H.264
            // frame.
            if (containerWidth < 1 || containerHeight < 1) return;

            VideoRotate.CenterX = containerWidth / 2;
            VideoRotate.CenterY = containerHeight / 2;
            VideoRotate.Angle = _rotationAngle;

            if (_rotationAngle == 180) return;

            double scale;
            var stretch = GetStretch();
            // With no stretch decision, the angle is applied but the earlier scale is kept.
            if (!stretch.HasValue) return;
            var isFill = stretch.Value == Stretch.Fill;

            if (isFill)
            {
                scale = containerHeight/(1.0*containerWidth);
                VideoScale.ScaleX = 1/scale;
            }
            else
            {
                scale = _videoHeight / (1.0 * _videoWidth);
                VideoScale.ScaleX = scale;
            }
            VideoScale.ScaleY = scale;
            VideoScale.CenterX = containerWidth/2;
            VideoScale.CenterY = containerHeight/2;
        }

        private void DisplayStatusChecktimerTick(object sender, EventArgs e)
        {
            if (_startedDisplaying || _cantDecodeH264)
            {
                State.Text = "";
                _displayStatusChecktimer.Stop();
                return;
            }

            // Nothing is shown until the first type 7 frame arrives.
            if (!_receivedIFrame) return;

            // Both conditions must hold: ten seconds since the first type 7 frame and 100 frames
            // already sent.
            if (Common.IsTimeOver(_firstInitInfoReceivedTick, MaxFrameDisplayTimeoutMs) &&
                _h264StartFrameCount >= MaxMediaElementFrameBuffer)
            {
                State.Text = "";
                _displayStatusChecktimer.Stop();

                StreamNotSupported(this, new EventArgs());
                DebugInfo.Text = "Could not start H264 \nrequested MJPEG";
                return;
            }

            // "Buffering" has 9 characters, so one dot is added per tick up to 12 dots (21
            // characters), and then the text resets.
            if (State.Text.Length > 20 || State.Text.Length == 0)
                State.Text = "Buffering";
            else State.Text += ".";
        }

        private void listener_ValueChanged(object sender, DependencyPropertyValueChangedEventArgs e)
        {
            // The first move away from zero marks the start of playback. It hides the JPEG image
            // and records the startup delay.
            if (!e.OldValue.Equals(e.NewValue) && e.OldValue.Equals(TimeSpan.FromSeconds(0)))
            {
                _startedDisplaying = true;
                _canShowTimestamp = true;
                ImgJpegDisplayer.Visibility = Visibility.Collapsed;
                _delay = Environment.TickCount - _firstInitInfoReceivedTick;

                _h264VideoSource.SetVideoStarted();
            }
            // Every position change takes one timestamp. An empty queue keeps the previous value.
            if(!e.OldValue.Equals(e.NewValue))
            {
                var newTime = _h264VideoSource.DequeueTimeStamp();
                if (!newTime.HasValue) return;
                _timeStamp = newTime.Value;
            }
        }

        public void SetFrame(FrameInfo frame)
        {
            _lastFrame = frame;
            // MJPEG frames are drawn only until H.264 playback starts. A first byte of 0 marks an
            // H.264 frame, whose NAL header is read at offset 4.
            if (frame.IsMjpegFrame() && !_startedDisplaying)
            {
                SetJpegFrame(frame);
            }
            else if (frame.Frame[0] == 0 && _h264VideoSource != null)
            {
                SetH264Frame(frame);
            }
        }

        public BrirarelLib.Utils.FrameQueue<SoundFrameInfo> GetSoundQueue()
        {
            return _audioSource.GetQueue();
        }

        private void SetJpegFrame(FrameInfo frame)
        {
            _canShowTimestamp = true;
            ImgJpegDisplayer.Visibility = Visibility.Visible;
            _lastJpeg = new BitmapImage();
            // A new BitmapImage per frame. AdjustRatio runs after the source is set so its pixel
            // size can be used.
            _lastJpeg.SetSource(new MemoryStream(frame.Frame, 0, frame.Frame.Length));
            _timeStamp = frame.TimeStamp;
            ImgJpegDisplayer.Source = _lastJpeg;
            AdjustRatio();
            DebugInfo.Text = "MJPEG";

        }

        private void SetH264Frame(FrameInfo frame)
        {
            // Stretch and rotation are recomputed on every H.264 frame, so layout and setting
            // changes are picked up.
            AdjustRatio();
            SetRotation();
            if(GetNaLuType(frame.Frame, 4) == 7)
            {
                // Returns false only when the resolution is refused; that frame and all later ones
                // are then dropped without being queued.
                if (!HandleFrameWithInitInfo(frame)) return;
            }

            // Frames that arrive before the first type 7 frame are dropped.
            if(!_receivedIFrame) return;

            DebugInfo.Text = "H264";

            _h264VideoSource.SetFrame(frame);
            if(_h264StartFrameCount < MaxMediaElementFrameBuffer)_h264StartFrameCount++;
        }

        /// <summary>
        /// Marks the stream as started even if parsing fails. A parse exception is logged and the
        /// frame is still forwarded.
        /// </summary>
        private bool HandleFrameWithInitInfo(FrameInfo frame)
        {
            if(!_receivedIFrame)
                _firstInitInfoReceivedTick = Environment.TickCount;

            _receivedIFrame = true;

            try
            {
                if (!ParseResolution(frame)) return false;
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
            }
            return true;
        }

        /// <summary>
        /// The source gets the resolution only from the first accepted type 7 frame. Later ones
        /// update the fields used for stretch and rotation only.
        /// </summary>
        private bool ParseResolution(FrameInfo frame)
        {
            var h264SpsHelper = H264SpsHelper.Read(frame.Frame);
            _videoWidth = h264SpsHelper.Width;
            _videoHeight = h264SpsHelper.Height;

            // Refusing needs a subscriber. _cantDecodeH264 ensures the event is raised once and
            // stops the timer.
            if (_videoWidth*_videoHeight > MaxResolution && StreamNotSupported != null)
            {
                DebugInfo.Text =
                    "H264 resolution:\n" + _videoWidth + "x" + _videoHeight + "\n too big - requesting MJPEG";

                if (!_cantDecodeH264)
                    StreamNotSupported(this, new EventArgs());
                _cantDecodeH264 = true;
                return false;
            }
            DebugInfo.Text = "H264 resolution:\n" + _videoWidth + "x" + _videoHeight;
            DebugInfo.Text += "\nDecodingOnGPU=" + VideoDisplay.IsDecodingOnGPU;

            if (!_h264VideoSource.IsResolutionSet())
            {
                _h264VideoSource.SetResolution(_videoWidth, _videoHeight);
            }

            return true;
        }

        private void AdjustRatio()
        {
            var stretch = GetStretch();
            if (!stretch.HasValue) return;

            ImgJpegDisplayer.Stretch = stretch.Value;
            VideoDisplay.Stretch = stretch.Value;
        }

        /// <summary>
        /// Reads the global ratio setting on every call. In automatic mode the ratio comes from the
        /// JPEG before playback and from the H.264 size after it. It returns null when neither is
        /// known.
        /// </summary>
        private Stretch? GetStretch()
        {
            _ratio = ApplicationState.RatioValue;
            if (_ratio == null) return null;

            if (_ratio.Ratio == ApplicationState.RatioValues.Fill)
            {
                return Stretch.Fill;
            }
            if (_ratio.Ratio == ApplicationState.RatioValues.Uniform)
            {
                return Stretch.Uniform;
            }

            if(_lastJpeg != null && !_startedDisplaying)
            {
                var imgage_ratio = (1.0 * _lastJpeg.PixelWidth) / (1.0 * _lastJpeg.PixelHeight);
                return StretchFromImageRatio(imgage_ratio);
            }

            if(_receivedIFrame && _videoHeight > 1 && _videoWidth > 1)
            {
                var imgage_ratio = (1.0 * _videoWidth)/(1.0* _videoHeight);
                return StretchFromImageRatio(imgage_ratio);
            }

            return null;
        }

        /// <summary>
        /// Chooses Fill when the container ratio divided by the image ratio lies strictly between
        /// about 0.7407 and 1.6. Example: 800x600 with 16:9 video gives 1.333/1.778 = 0.75, so
        /// Fill; 400x600 gives 0.375, so Uniform. A zero height gives infinity or NaN, which falls
        /// to Uniform.
        /// </summary>
        private Stretch StretchFromImageRatio(double imageprop)
        {
            var currentprop = (LayoutRoot.ActualWidth / LayoutRoot.ActualHeight) / imageprop;
            if (currentprop < 1.6f && currentprop > 0.7407407276587887)
                return Stretch.Fill;
            else
                return Stretch.Uniform;
        }

        /// <summary>
        /// The low five bits of the NAL header byte are nal_unit_type.
        /// </summary>
        protected int GetNaLuType(byte[] bytes, int offset)
        {
            return bytes[offset] & 0x1F;
        }

        /// <summary>
        /// Stops the timer, video and sound. The sources and the listener are left as they are.
        /// </summary>
        public void Dispose()
        {
            if(_displayStatusChecktimer.IsEnabled)
                _displayStatusChecktimer.Stop();
            VideoDisplay.Stop();
            SoundPlayer.Stop();
        }

        public TimeSpan GetDelayMs()
        {
            return TimeSpan.FromMilliseconds(_delay);
        }

        public bool CanShowTimestamp
        {
            get { return _canShowTimestamp; }
        }
    }
}

/*
 * Shows a camera channel as a series of JPEG frames. Each frame is loaded into one shared
 * BitmapImage, and its timestamp and raw bytes are kept for GetCurTimeStamp and TakeScreenshot.
 * Stretch follows the ratio setting captured when the control loads; in automatic mode it uses the
 * picture and container proportions. Audio frames go into the queue of a separate source that
 * SoundPlayer plays. Rotation is ignored and the reported delay is always zero.
 */
using CameraView.Localization;
using BrirarelLib;
using BrirarelLib.BrirarelManagerFiles;
using BrirarelLib.Sound;
using BrirarelLib.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CameraView.Brirarel
{
    public partial class MjpegDisplay : UserControl, IFrameDisplayer, IDisposable
    {
        public MjpegDisplay()
        {
            InitializeComponent();
            // The same BitmapImage stays bound. Each SetFrame only replaces its source.
            Image.Source = _imgage;

            if (ApplicationState.ShowDebugInfo)
                Resolution.Visibility = Visibility.Visible;

            // Half the audio buffer length used by the H.264 displayer.
            _audioSource.BufferLength = 500;
            SoundPlayer.SetSource(_audioSource);
            SoundPlayer.BufferingTime = new TimeSpan(0);
        }

        private DateTime _lastVideoTimeStamp;

        public DateTime GetCurTimeStamp()
        {
            return _lastVideoTimeStamp;
        }

        private ApplicationState.RatioSettings _ratio;
        public event EventHandler StreamNotSupported;
        /// <summary>
        /// Rotation is not supported here, so the angle is discarded.
        /// </summary>
        public void SetRotationAngle(int angle)
        {
        }

        private readonly BrirarelAudioMediaStreamSource _audioSource = new BrirarelAudioMediaStreamSource();

        public BrirarelLib.Utils.FrameQueue<SoundFrameInfo> GetSoundQueue()
        {
            return _audioSource.GetQueue();
        }

        /// <summary>
        /// Scales multiply across calls; ResetZoom brings them back to 1.
        /// </summary>
        public void Zoom(Point center, double scaleX, double scaleY)
        {
            ZoomScale.CenterX = center.X;
            ZoomScale.CenterY = center.Y;

            ZoomScale.ScaleX*=scaleX;
            ZoomScale.ScaleY*=scaleY;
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

        private volatile bool _canShowTimestamp;
        /// <summary>
        /// Any exception is logged and swallowed, so the steps after the failing one are skipped
        /// for that frame.
        /// </summary>
        public void SetFrame(FrameInfo frame)
        {
            try
            {
                _canShowTimestamp = true;
                
                _lastVideoTimeStamp = frame.TimeStamp;

                byte[] frameByteBuffer = frame.Frame;
                _lastFrame = frame.Frame;
                _imgage.SetSource(new System.IO.MemoryStream(frameByteBuffer,0, frameByteBuffer.Length));

                // The debug text is rebuilt at most once per second, measured with
                // Environment.TickCount.
                if (ApplicationState.ShowDebugInfo && Environment.TickCount - _lastResolutionUpdateMs > 1000)
                {
                    Resolution.Text = "MJPEG\n" + Localization.Localization.PictureResolutionString + " \n" + _imgage.PixelWidth.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                                "x" + _imgage.PixelHeight.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\n" + Localization.Localization.ContainerSizeString + "\n" + ActualWidth + "x" + ActualHeight;
                    
                    _lastResolutionUpdateMs = Environment.TickCount;
                }

                // _ratio stays null until Loaded runs; until then the stretch is left unchanged.
                if (_ratio == null) return;
                if (_ratio.Ratio == ApplicationState.RatioValues.Fill)
                {
                    Image.Stretch = Stretch.Fill;
                }
                else if (_ratio.Ratio == ApplicationState.RatioValues.Uniform)
                {
                    Image.Stretch = Stretch.Uniform;
                }
                else
                {
                    SetAutoRatio();
                }
            }
            catch (Exception e)
            {
                SLogger.LogException(e);
            }
        }

        private byte[] _lastFrame;
        private int _lastResolutionUpdateMs;

        private readonly BitmapImage _imgage = new BitmapImage();

        public void SwitchSound(bool soundOn)
        {
            if (soundOn) SoundPlayer.Play();
            else SoundPlayer.Stop();
        }
        public void SetVolume(double volume)
        {
            SoundPlayer.Volume = volume;
        }

        public byte[] TakeScreenshot()
        {
            // The raw bytes of the last JPEG, or null before the first frame.
            return _lastFrame;
        }

        public FrameworkElement GetVideoControl()
        {
            return Image;
        }
        /// <summary>
        /// Same thresholds as the H.264 displayer. Example: 1280x720 in a 640x480 grid gives
        /// 1.333/1.778 = 0.75, so Fill. A zero-height grid falls to Uniform.
        /// </summary>
        private void SetAutoRatio()
        {
            var imgage_ratio = (1.0 * _imgage.PixelWidth) / (1.0 * _imgage.PixelHeight);
            var currentprop = (Imggrid.ActualWidth / Imggrid.ActualHeight) / imgage_ratio;
            if (currentprop < 1.6f && currentprop > 0.7407407276587887)
                Image.Stretch = Stretch.Fill;
            else
                Image.Stretch = Stretch.Uniform;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The setting is read only here.
            _ratio = ApplicationState.RatioValue;
        }

        public void Dispose()
        {
            // Stops only the sound; the image and audio source stay as they are.
            SoundPlayer.Stop();
        }

        public TimeSpan GetDelayMs()
        {
            return TimeSpan.FromMilliseconds(0);
        }

        public bool CanShowTimestamp { get { return _canShowTimestamp; } }

    }
}

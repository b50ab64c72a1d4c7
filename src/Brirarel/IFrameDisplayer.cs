/*
 * One contract for every frame display of a camera tile, so the tile can pass frames in, read back
 * the time stamp and delay, and steer sound, zoom, rotation and screenshots without knowing which
 * codec is behind it.
 */
using System;
using System.Windows;
using System.Windows.Media;
using BrirarelLib.BrirarelManagerFiles;
using BrirarelLib.Utils;

namespace CameraView.Brirarel
{
    /// <summary>
    /// Shows the frames of a camera tile: MjpegDisplay for JPEG frames, H264Displayer for H.264.
    /// </summary>
    public interface IFrameDisplayer : IDisposable
    {
        event EventHandler StreamNotSupported;
        void SetFrame(FrameInfo frame);
        DateTime GetCurTimeStamp();
        bool CanShowTimestamp { get; }
        void SetRotationAngle(int angle);
        FrameQueue<SoundFrameInfo> GetSoundQueue();
        void SwitchSound(bool soundOn);
        void SetVolume(double volume);
        void Zoom(Point center, double scaleX, double scaleY);
        ScaleTransform GetScaleTransform();
        void ResetZoom();
        byte[] TakeScreenshot();
        FrameworkElement GetVideoControl();
        TimeSpan GetDelayMs();
    }
}

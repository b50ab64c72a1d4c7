/*
 * Plays H.264 video, but it cannot open before the frame size is known and cannot answer a sample
 * request before a frame is queued. Silverlight's callbacks and the app's SetResolution and
 * SetFrame all take _lock and check the pending flags, so whichever side comes second does the
 * reporting. Sample times come from H264TimeStamps, which also keeps the frame time stamps that
 * DequeueTimeStamp returns once SetVideoStarted was called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Media;
using BrirarelLib.BrirarelManagerFiles;
using BrirarelLib.Utils;

namespace BrirarelLib
{
    /// <summary>
    /// Plays the H.264 frames (Annex B) given to SetFrame in a MediaElement. The media opens once
    /// SetResolution was called; a sample asked for before a frame is there is reported when the
    /// frame comes.
    /// </summary>
    public class H264MediaStreamSource : LiveMediaStreamSource
    {

        private readonly H264TimeStamps _timeStamps;
        /// <summary>
        /// Bounded to 100 frames; the oldest is dropped when it is full.
        /// </summary>
        private readonly FrameQueue<FrameInfo> _frames = new FrameQueue<FrameInfo>(100);
        private readonly object _lock = new object();
        private MediaStreamDescription _videoDescription;
        private int _width;
        private int _height;
        /// <summary>
        /// Set when the element asks to open before the size is known; ReportOpen clears it so each
        /// request is reported once.
        /// </summary>
        private bool _openRequested;
        /// <summary>
        /// Cleared only when a frame is actually reported, so a request made on an empty queue
        /// stays pending.
        /// </summary>
        private bool _sampleRequested;

        public H264MediaStreamSource(bool useSimpleTimestamps)
        {
            _timeStamps = new H264TimeStamps(useSimpleTimestamps);
        }

        public bool IsResolutionSet()
        {
            lock (_lock) return _width > 0 && _height > 0;
        }

        public void SetResolution(int width, int height)
        {
            lock (_lock)
            {
                _width = width;
                _height = height;
                // Once the media has opened, a later call only stores the new size; the
                // description already reported keeps the old one.
                if (_openRequested) ReportOpen();
            }
        }

        public void SetFrame(FrameInfo frame)
        {
            // The enqueue happens outside _lock, since FrameQueue locks on its own.
            _frames.Enqueue(frame);
            lock (_lock)
            {
                // With no request pending, the frame waits in the queue for the next
                // GetSampleAsync.
                if (_sampleRequested) ReportSample();
            }
        }

        public void SetVideoStarted()
        {
            _timeStamps.SetVideoStarted();
        }

        public DateTime? DequeueTimeStamp()
        {
            return _timeStamps.DequeueTimeStamp();
        }

        protected override void OpenMediaAsync()
        {
            lock (_lock)
            {
                _openRequested = true;
                if (_width > 0 && _height > 0) ReportOpen();
            }
        }

        private void ReportOpen()
        {
            // The caller must hold _lock.
            _openRequested = false;
            var streamAttributes = new Dictionary<MediaStreamAttributeKeys, string>();
            streamAttributes[MediaStreamAttributeKeys.VideoFourCC] = "H264";
            streamAttributes[MediaStreamAttributeKeys.Width] = _width.ToString(CultureInfo.InvariantCulture);
            streamAttributes[MediaStreamAttributeKeys.Height] = _height.ToString(CultureInfo.InvariantCulture);
            _videoDescription = new MediaStreamDescription(MediaStreamType.Video, streamAttributes);

            ReportLiveMediaOpened(_videoDescription);
        }

        protected override void GetSampleAsync(MediaStreamType mediaStreamType)
        {
            lock (_lock)
            {
                _sampleRequested = true;
                // On an empty queue this returns at once with the flag still set, and the next
                // SetFrame completes the request.
                ReportSample();
            }
        }

        private void ReportSample()
        {
            var frame = _frames.Dequeue();
            if (frame == null) return;
            _sampleRequested = false;
            // The tick is taken when the sample is reported, so corrected times are bounded by the
            // time since the first report.
            long time = _timeStamps.GetSampleTime(frame.TimeStamp, Environment.TickCount);
            var sample = new MediaStreamSample(_videoDescription, new MemoryStream(frame.Frame), 0, frame.Frame.Length, time, NoAttributes);
            ReportGetSampleCompleted(sample);
        }

        protected override void CloseMedia()
        {
            // Empties the queue but leaves both pending flags as they are.
            _frames.Clear();
        }
    }
}

using System;
using System.Collections.Generic;

namespace BrirarelLib.Utils
{
    /// <summary>
    /// Time of the H.264 samples given to the media element, and the queue of the frames' own time
    /// stamps that the displayer reads as the picture moves on. Simple sample times are the frames'
    /// time stamps from the first frame on; corrected ones never go back and never run ahead of the
    /// time passed since the first frame, so a camera clock that jumps does not stall the picture.
    /// </summary>
    public class H264TimeStamps
    {
        private const int MaxQueued = 100;

        private readonly bool _useSimpleTimestamps;
        private readonly Queue<DateTime> _shown = new Queue<DateTime>();
        private DateTime _firstTimeStamp;
        private int _firstTick;
        private bool _hasFirst;
        private long _lastSampleTime = -TimeSpan.TicksPerMillisecond;
        private bool _videoStarted;

        public H264TimeStamps(bool useSimpleTimestamps)
        {
            _useSimpleTimestamps = useSimpleTimestamps;
        }

        /// <summary>
        /// The sample time, in 100 ns units, of a frame given to the media element at tick (an
        /// Environment.TickCount value).
        /// </summary>
        public long GetSampleTime(DateTime frameTimeStamp, int tick)
        {
            lock (_shown)
            {
                if (!_hasFirst)
                {
                    _hasFirst = true;
                    _firstTimeStamp = frameTimeStamp;
                    _firstTick = tick;
                }
                long time = (frameTimeStamp - _firstTimeStamp).Ticks;
                if (!_useSimpleTimestamps)
                {
                    long elapsed = (long)unchecked(tick - _firstTick) * TimeSpan.TicksPerMillisecond;
                    time = Math.Max(_lastSampleTime + TimeSpan.TicksPerMillisecond, Math.Min(time, elapsed));
                }
                _lastSampleTime = time;
                if (_videoStarted)
                {
                    if (_shown.Count >= MaxQueued) _shown.Dequeue();
                    _shown.Enqueue(frameTimeStamp);
                }
                return time;
            }
        }

        public void SetVideoStarted()
        {
            lock (_shown) _videoStarted = true;
        }

        public DateTime? DequeueTimeStamp()
        {
            lock (_shown)
                return _shown.Count > 0 ? _shown.Dequeue() : (DateTime?)null;
        }
    }
}

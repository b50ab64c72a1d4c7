using System;

namespace BrirarelLib.Stat
{
    /// <summary>
    /// Figures of the frames that reach one screen, for the debug overlay: receive is the interval
    /// between arrivals, frame the interval between time stamps, buffer the time from a frame's
    /// time stamp to its arrival. UpdateStat takes a snapshot that the getters then read.
    /// </summary>
    public class FrameBuffer
    {
        private const int WindowMs = 5000;
        private readonly TickCountFlowStatistics _receive = new TickCountFlowStatistics(WindowMs, 1);
        private readonly TickCountFlowStatistics _frame = new TickCountFlowStatistics(WindowMs, 1);
        private readonly TickCountFlowStatistics _buffer = new TickCountFlowStatistics(WindowMs, 1);
        private readonly double[] _snapshot = new double[9];

        internal void FrameReceived(DateTime timeStamp)
        {
            int now = Environment.TickCount;
            _receive.Add(now);
            _frame.Add(unchecked((int)(timeStamp.Ticks / TimeSpan.TicksPerMillisecond)));
            _buffer.AddValue(now, (DateTime.UtcNow - timeStamp).TotalMilliseconds);
        }

        public void UpdateStat()
        {
            var all = new[] { _receive, _buffer, _frame };
            lock (_snapshot)
            {
                for (int i = 0; i < all.Length; i++)
                {
                    _snapshot[i * 3] = all[i].Avg;
                    _snapshot[i * 3 + 1] = all[i].Max;
                    _snapshot[i * 3 + 2] = all[i].Min;
                }
            }
        }

        private double Get(int index)
        {
            lock (_snapshot) return _snapshot[index];
        }

        public double GetReceiveAverageDelay() { return Get(0); }
        public double GetReceiveMaxDelay() { return Get(1); }
        public double GetReceiveMinDelay() { return Get(2); }
        public double GetBufferAverageDelay() { return Get(3); }
        public double GetBufferMaxDelay() { return Get(4); }
        public double GetBufferMinDelay() { return Get(5); }
        public double GetFrameAverageDelay() { return Get(6); }
        public double GetFrameaxDelay() { return Get(7); }
        public double GetFrameMinDelay() { return Get(8); }
    }
}

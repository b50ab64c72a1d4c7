using System;
using System.Collections.Generic;

namespace BrirarelLib.Stat
{
    /// <summary>
    /// Statistics of a flow of events over the last windowMs milliseconds: Add takes the tick count
    /// of each event, and Avg, Max and Min are the intervals between them in ms. Statistics are
    /// actual once minSamples intervals are held and the last event is recent enough.
    /// </summary>
    public class TickCountFlowStatistics
    {
        private readonly int _windowMs;
        private readonly int _minSamples;
        private readonly Queue<KeyValuePair<int, double>> _samples = new Queue<KeyValuePair<int, double>>();
        private bool _hasLast;
        private int _lastTick;

        public TickCountFlowStatistics(int windowMs, int minSamples)
        {
            _windowMs = windowMs;
            _minSamples = minSamples;
        }

        public void Add(int tick)
        {
            lock (_samples)
            {
                if (_hasLast)
                    AddValue(tick, unchecked(tick - _lastTick));
                _hasLast = true;
                _lastTick = tick;
            }
        }

        /// <summary>
        /// Adds a value measured at a moment (in ms on any steady scale, wrapping like TickCount), for
        /// flows whose figure is not the interval itself.
        /// </summary>
        public void AddValue(int at, double value)
        {
            lock (_samples)
            {
                _samples.Enqueue(new KeyValuePair<int, double>(at, value));
                while (unchecked(at - _samples.Peek().Key) > _windowMs)
                    _samples.Dequeue();
            }
        }

        public double Avg
        {
            get { return Aggregate((acc, v) => acc + v, 0, true); }
        }

        public double Max
        {
            get { return Aggregate(Math.Max, double.MinValue, false); }
        }

        public double Min
        {
            get { return Aggregate(Math.Min, double.MaxValue, false); }
        }

        public bool IsStatisticsActual(int ms)
        {
            lock (_samples)
                return _samples.Count >= _minSamples && _hasLast && Environment.TickCount - _lastTick <= ms;
        }

        private double Aggregate(Func<double, double, double> step, double seed, bool average)
        {
            lock (_samples)
            {
                if (_samples.Count == 0) return 0;
                double result = seed;
                foreach (var sample in _samples)
                    result = step(result, sample.Value);
                return average ? result / _samples.Count : result;
            }
        }
    }
}

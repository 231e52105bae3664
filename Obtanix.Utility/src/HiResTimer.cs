/*
 * Measures repeated intervals with the Windows performance counter and reports the sample count,
 * the longest interval and the average interval in seconds. Each Start records the counter and
 * counts a sample. Each Stop adds the time since the latest Start to a running total and updates
 * the maximum.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Obtanix.Utility
{
    public class HiResTimer
    {
        private long _initialCount;
        private long _accumulatedCounts;
        private long _max;
        private int _sampleCount;
        private string _name;

        [DllImport("kernel32.dll")]
        [SuppressUnmanagedCodeSecurity]
        private static extern bool QueryPerformanceCounter(out long count);

        [DllImport("kernel32.dll")]
        [SuppressUnmanagedCodeSecurity]
        private static extern bool QueryPerformanceFrequency(out long frequency);

        public HiResTimer(string name)
        {
            _name = name;
        }

        public void Start()
        {
            QueryPerformanceCounter(out _initialCount);
            _sampleCount++;
        }

        public void Stop()
        {
            // Before the first Start there is no starting count to measure from.
            if (_sampleCount <= 0)
            {
                return;
            }
            long endCount;
            QueryPerformanceCounter(out endCount);
            long lastCount = endCount - _initialCount;
            _max = Math.Max(_max, lastCount);
            _accumulatedCounts += lastCount;
        }

        public override string ToString()
        {
            if (_sampleCount < 1)
            {
                return _name + " never started";
            }
            long frequency;
            QueryPerformanceFrequency(out frequency);
            // Counter values become seconds when divided by the counts-per-second frequency;
            // 30,000,000 counts over 3 samples at 10,000,000 per second average 1 second.
            double averageSeconds = _accumulatedCounts / (double)_sampleCount / frequency;
            return _name
                + "\n\tSamples: " + _sampleCount
                + "\n\tMax Seconds: " + _max / (double)frequency
                + "\n\tAverage Seconds: " + averageSeconds
                + "\n";
        }
    }
}

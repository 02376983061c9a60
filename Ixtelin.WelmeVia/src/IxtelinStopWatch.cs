using System.Diagnostics;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Wraps Stopwatch behind IIxtelinStopWatch. The split times read the elapsed time without
    /// stopping the watch.
    /// </summary>
    public class IxtelinStopWatch : IIxtelinStopWatch
    {
        private readonly Stopwatch stopwatch = new Stopwatch();

        public bool IsRunning => stopwatch.IsRunning;

        public void Reset() => stopwatch.Reset();

        public long SplitTimeInMilliSeconds() => stopwatch.ElapsedMilliseconds;

        public double SplitTimeInSeconds() => stopwatch.Elapsed.TotalSeconds;

        public void Start() => stopwatch.Start();

        public void Stop() => stopwatch.Stop();
    }
}

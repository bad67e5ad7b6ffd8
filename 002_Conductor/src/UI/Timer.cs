using System;

namespace Conductor.UI
{
    /// <summary>
    /// Calls back every interval after Start, or once when Repeat is false. The callback runs on a
    /// pool thread.
    /// </summary>
    public class Timer
    {
        private readonly long _interval;
        private readonly Action _callback;
        private readonly System.Threading.Timer _timer;

        public Timer(long milliseconds, Action callback)
        {
            _interval = milliseconds;
            _callback = callback;
            _timer = new System.Threading.Timer(_ => Elapsed());
        }

        public bool Repeat { get; set; } = true;

        public void Start()
        {
            _timer.Change(_interval, Repeat ? _interval : System.Threading.Timeout.Infinite);
        }

        /// <summary>Starts the countdown again from the full interval.</summary>
        public void RestartTimer()
        {
            Start();
        }

        public void Cancel()
        {
            _timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        private void Elapsed()
        {
            _callback();
        }
    }
}

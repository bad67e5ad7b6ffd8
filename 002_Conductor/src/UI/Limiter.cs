using System;
using System.Threading.Tasks;

namespace Conductor.UI
{
    /// <summary>Runs an action only when the last one ran at least the given time ago; others are dropped.</summary>
    public class Limiter
    {
        private readonly TimeSpan _interval;
        private DateTime _last = DateTime.MinValue;

        public Limiter(int milliseconds)
        {
            _interval = TimeSpan.FromMilliseconds(milliseconds);
        }

        public async void Do(Func<Task> action)
        {
            var now = DateTime.UtcNow;
            if (now - _last < _interval)
            {
                return;
            }
            _last = now;
            await action();
        }
    }
}

using System;

namespace Talvora.Core.Utility
{
    public static class TimeSpanUtils
    {
        /// <summary>Seconds as "m:ss", or "h:mm:ss" from an hour on.</summary>
        public static string ToTimeString(this int seconds)
        {
            var time = TimeSpan.FromSeconds(seconds);
            return time.TotalHours >= 1 ? $"{(int)time.TotalHours}:{time:mm\\:ss}" : $"{time.Minutes}:{time:ss}";
        }
    }
}

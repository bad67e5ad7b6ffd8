using System;
using System.Collections.Generic;

namespace Talvora.Core
{
    /// <summary>Where the core reports the errors it handles; the app sets it at start-up.</summary>
    public static class IARLogStatic
    {
        public static Action<string, Exception, IDictionary<string, string>> TrackErrorAction { get; set; }

        internal static void TrackError(string message, Exception ex) => TrackErrorAction?.Invoke(message, ex, null);
    }
}

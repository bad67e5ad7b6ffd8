// Stand-in for App Center (Microsoft.AppCenter, .Analytics, .Crashes): it writes to a local log
// file, appcenter.log in the app's files folder, one line an entry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// The app secret is ignored and nothing leaves the device; App Center itself uses the
        /// secret to identify the app and uploads what it tracks.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            Write("start " + string.Join(", ", services.Select(s => s.Name)));
        }

        internal static void Write(string line)
        {
            lock (typeof(AppCenter))
            {
                Directory.CreateDirectory(Android.App.Host.Settings.FilesDir);
                File.AppendAllText(Path.Combine(Android.App.Host.Settings.FilesDir, "appcenter.log"), $"{DateTime.UtcNow:O} {line}{Environment.NewLine}");
            }
        }

        internal static string Format(IDictionary<string, string> properties)
        {
            return properties == null ? "" : " " + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            AppCenter.Write("event " + name + AppCenter.Format(properties));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            AppCenter.Write("error " + exception.GetType().Name + ": " + exception.Message + AppCenter.Format(properties));
        }
    }
}

// Stand-in for Xamarin.Essentials: its Android side (Platform, Connectivity).
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Essentials
{
    /// <summary>After Init it follows the activities, as Essentials does: the current one is the top activity.</summary>
    public static class Platform
    {
        private static bool _initialized;

        public static Activity CurrentActivity => _initialized ? Host.Current : null;

        public static void Init(Activity activity, Bundle bundle)
        {
            _initialized = true;
        }
    }

    public enum ConnectionProfile
    {
        WiFi = 4
    }

    public static class Connectivity
    {
        /// <summary>WiFi while the phone is joined to a Wi-Fi network.</summary>
        public static IEnumerable<ConnectionProfile> ConnectionProfiles
        {
            get
            {
                var context = Platform.CurrentActivity ?? Application.Context;
                var manager = (Android.Net.ConnectivityManager)context?.GetSystemService(Context.ConnectivityService);
                var network = manager?.ActiveNetwork;
                return network != null && manager.GetNetworkCapabilities(network).HasTransport(Android.Net.TransportType.Wifi)
                    ? new[] { ConnectionProfile.WiFi }
                    : new ConnectionProfile[0];
            }
        }
    }
}

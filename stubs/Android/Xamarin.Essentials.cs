// Stand-in for Xamarin.Essentials: its Android side (Platform, Connectivity).
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
        }
    }

    public enum ConnectionProfile
    {
        Unknown = 0,
        Bluetooth = 1,
        Cellular = 2,
        Ethernet = 3,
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

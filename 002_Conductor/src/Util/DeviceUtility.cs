/*
 * Reports device, OS, app and Wi-Fi details from Android system services, and restarts or ends the
 * app process. Wi-Fi queries go through the WifiManager returned by GetWifiManager, and
 * IsWifiConnected picks its method by API level.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Net.Wifi;
using Android.Net;
using Android.OS;
using AndroidX.Core.Content.PM;
using Microsoft.AppCenter.Analytics;

using Xamarin.Essentials;

namespace Conductor.Util
{
    static class DeviceUtility
    {
        /// <summary>
        /// Returns "N/A" when there is no SSID, or only Android's "<unknown ssid>" placeholder.
        /// </summary>
        public static string GetSSID(this Context context)
        {
            string result = "N/A";

            var ssid = GetWifiManager(context).ConnectionInfo?.SSID;
            if (!string.IsNullOrEmpty(ssid) && ssid != "<unknown ssid>")
            {
                // The range drops the first and last characters, which Android puts as quotes
                // around a UTF-8 SSID, so "abc" in quotes becomes abc.
                result = ssid[1..^1];
            }

            return result;
        }

        public static string DeviceName
        {
            get
            {
                // A null or empty model gives an empty name; a model not starting with the
                // manufacturer gets it prefixed, so maker M and model X1 give "M X1", while model
                // "M X1" is kept as is.
                return Build.Model switch
                {
                    null or "" => string.Empty,
                    var m when !m.StartsWith(Build.Manufacturer) => $"{Build.Manufacturer} {Build.Model}",
                    _ => Build.Model,
                };
            }
        }

        public static string GetIPAddress(this Context context)
        {
            // WifiInfo packs the IPv4 address little-endian, and BitConverter on a little-endian
            // device yields the bytes in dotted order, e.g. 0x0101A8C0 gives 192.168.1.1.
            return new System.Net.IPAddress(BitConverter.GetBytes(GetWifiManager(context).ConnectionInfo.IpAddress)).ToString();
        }

        public static string GetMACAddress(this Context context)
        {
            return GetWifiManager(context).ConnectionInfo.MacAddress;
        }

        public static string OSVersion
        {
            get
            {
                // Any reported 64-bit ABI counts as 64-bit.
                var architecture = Build.Supported64BitAbis.Count > 0 ? "64-bit" : "32-bit";
                return $"Android {Build.VERSION.Release} ({(int)Build.VERSION.SdkInt}), {architecture}";
            }
        }

        public static string GetAppVersion(this Context context, bool containVersionCode = false)
        {
            var info = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            var version = info.VersionName;
            if(containVersionCode)
            {
                // Appends the long version code, giving e.g. "1.2 (34)".
                version += $" ({PackageInfoCompat.GetLongVersionCode(info)})";
            }
            return version;
        }

        public static void Restart(Context context)
        {
            var intent = context.PackageManager.GetLaunchIntentForPackage(context.PackageName);
            // ClearTop closes any activities above an existing instance of the launch activity in
            // its task.
            intent.AddFlags(ActivityFlags.ClearTop);
            context.StartActivity(intent);
        }

        public static void CloseApp()
        {
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        static WifiManager GetWifiManager(this Context context)
        {
            return (WifiManager)context.GetSystemService(Context.WifiService);
        }

        public static bool IsWifiConnected(this Context context)
        {
            // API levels above 28 rely on the Xamarin.Essentials connection profiles.
            if ((int)Build.VERSION.SdkInt > 28)
            {
                var result = Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi);
                // The two checks below only feed an analytics event when the profile check finds
                // no Wi-Fi; they never change the result.
                if (result == false)
                {
                    var connectivityManager = (ConnectivityManager)(context.GetSystemService(Context.ConnectivityService));
                    var network = connectivityManager.ActiveNetwork;
                    var capabilities = connectivityManager.GetNetworkCapabilities(network);
                    var detected1 = capabilities != null && capabilities.HasTransport(TransportType.Wifi);

                    var networkInfo = connectivityManager.GetNetworkInfo(network);
                    var detected2 = networkInfo != null && (networkInfo.Type == ConnectivityType.Wifi || networkInfo.TypeName.Contains("wifi")) && networkInfo.IsAvailable && networkInfo.IsConnectedOrConnecting;

                    Analytics.TrackEvent("Wi-FI is not connected.", new System.Collections.Generic.Dictionary<string, string> { { "connected1", detected1.ToString() }, { "connected2", detected2.ToString() } });
                }

                return result;   
            }
            else
            {
                var wifiManager = GetWifiManager(context);
                if (!wifiManager.IsWifiEnabled)
                    return false;
    
                // NetworkId -1 means Wi-Fi is on but not associated with any network.
                return wifiManager.ConnectionInfo.NetworkId == -1 ? false : true;
            }
        }
    }
}

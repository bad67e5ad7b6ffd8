using System.Net;
using Android.App;
using Android.OS;
using Android.Content.PM;
using Android.Runtime;
using Java.Lang;
using AndroidX.Preference;

namespace Conductor.Fragments.Settings.Version
{
    class SettingsVersion : PreferenceFragmentCompat
    {
        Preference appVersion;
        Preference systemSoftwareVersion;

        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            AddPreferencesFromResource(Resource.Xml.preference_version);

            var packageInfo = Context.PackageManager.GetPackageInfo(Context.PackageName, 0);

            appVersion = FindPreference("app_version");
            // The summary shows the name and code together, for example 2.1.0 (57).
            appVersion.Summary = $"{packageInfo.VersionName} ({packageInfo.VersionCode})";


            // Get Talvora Version
            var version = TalvoraHelper.CurrentTalvora?.SystemSoftwareVersion;

            systemSoftwareVersion = FindPreference("system_software_version");
            systemSoftwareVersion.Summary = version?.ToString() ?? "Not Connected";


            // IP Address
            FindPreference("ip_address").Summary = GetIPAddress();


            // Time Zone
            FindPreference("timezone").Summary = System.TimeZoneInfo.Local.Id;


            // Copyright
            FindPreference("copyright").Summary = GetString(Resource.String.copyright, System.DateTime.Now.Year.ToString());
        }

        string GetIPAddress()
        {
            // WifiManager reports the address as an int whose lowest byte is the first octet. Zero
            // means Wi-Fi has no address, so the placeholder is returned.
            var number = this.Context.GetSystemService("wifi").JavaCast<Android.Net.Wifi.WifiManager>().ConnectionInfo.IpAddress;
            if (number == 0)
                return "No IP Address";
            // On a little-endian device GetBytes writes the lowest byte first, so the octets come
            // out in order. For example, 0x0A00A8C0 gives the bytes C0 A8 00 0A, which prints as
            // 192.168.0.10.
            System.Net.IPAddress address = new System.Net.IPAddress(System.BitConverter.GetBytes(number));
            return address.ToString();
        }
    }
}

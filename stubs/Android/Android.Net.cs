// Stand-in for Android: Android.Net and Android.Net.Wifi. The phone's Wi-Fi state comes from the
// host's settings (Android.App.Host.Settings); the defaults are a phone joined to a Wi-Fi network
// "Home" with address 127.0.0.1.
using System.Collections.Generic;

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
        public static Uri Parse(string uriString)
        {
            return new StringUri(uriString);
        }

        private sealed class StringUri : Uri
        {
            private readonly string _value;

            public StringUri(string value)
            {
                _value = value;
            }

            public override string ToString()
            {
                return _value;
            }
        }
    }

    public sealed class Network : Java.Lang.Object
    {
    }

    public enum TransportType
    {
        Cellular = 0,
        Wifi = 1
    }

    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1
    }

    public class NetworkCapabilities : Java.Lang.Object
    {
        private readonly HashSet<TransportType> _transports;

        internal NetworkCapabilities(params TransportType[] transports)
        {
            _transports = new HashSet<TransportType>(transports);
        }

        public bool HasTransport(TransportType transportType)
        {
            return _transports.Contains(transportType);
        }
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(ConnectivityType type)
        {
            Type = type;
        }

        public ConnectivityType Type { get; }
        public string TypeName => Type == ConnectivityType.Wifi ? "WIFI" : "MOBILE";
        public bool IsAvailable => true;
        public bool IsConnectedOrConnecting => true;
    }

    /// <summary>Answers from the Wi-Fi manager's state: Wi-Fi is the active network while it is joined.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        private readonly Wifi.WifiManager _wifi;

        internal ConnectivityManager(Wifi.WifiManager wifi)
        {
            _wifi = wifi;
        }

        public Network ActiveNetwork => _wifi.IsJoined ? new Network() : null;

        public NetworkCapabilities GetNetworkCapabilities(Network network)
        {
            return network == null ? null : new NetworkCapabilities(TransportType.Wifi);
        }

        public NetworkInfo GetNetworkInfo(Network network)
        {
            return network == null ? null : new NetworkInfo(ConnectivityType.Wifi);
        }
    }
}

namespace Android.Net.Wifi
{
    public class WifiInfo : Java.Lang.Object
    {
        /// <summary>The SSID in quotes, as Android gives it.</summary>
        public string SSID => "\"" + Android.App.Host.Settings.Ssid + "\"";
        /// <summary>IPv4 with the first octet in the lowest byte; 0 when there is none.</summary>
        public int IpAddress => System.Net.IPAddress.TryParse(Android.App.Host.Settings.IpAddress, out var ip) ? System.BitConverter.ToInt32(ip.GetAddressBytes(), 0) : 0;
        public string MacAddress { get; set; } = "02:00:00:00:00:00";
        public int NetworkId { get; set; } = 1;
    }

    public class WifiManager : Java.Lang.Object
    {
        public bool IsWifiEnabled => Android.App.Host.Settings.WifiOn;
        public WifiInfo ConnectionInfo { get; } = new WifiInfo();

        internal bool IsJoined => IsWifiEnabled && ConnectionInfo != null && ConnectionInfo.NetworkId != -1;
    }
}

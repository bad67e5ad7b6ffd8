using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talvora.Core.Player.DeviceControl
{
    /// <summary>The player's identity, network, language and clock, and its power.</summary>
    public class TalvoraBasicInfo : DeviceControlBase
    {
        /// <summary>The languages a player speaks: locale code to the name shown, in a fixed order.</summary>
        public static Dictionary<string, string> Languages { get; } = new Dictionary<string, string>
        {
            ["en_US"] = "English",
            ["ko_KR"] = "한국어",
            ["ja_JP"] = "日本語",
            ["zh_CN"] = "简体中文",
            ["zh_TW"] = "繁體中文",
            ["de_DE"] = "Deutsch",
            ["fr_FR"] = "Français",
        };

        public TalvoraBasicInfo(ITalvora talvora) : base(talvora)
        {
        }

        /// <summary>The player's language, as Languages names it.</summary>
        public string DefaultEncoding { get; private set; }

        /// <summary>The wired network; not set (IsSet) when the player has none.</summary>
        public NetworkInfo Lan { get; private set; } = new NetworkInfo();

        public NetworkInfo WiFi { get; private set; } = new NetworkInfo();

        /// <summary>The player's time zone (an IANA id).</summary>
        public string TimeZone { get; private set; }

        /// <summary>The player's clock, in its time zone.</summary>
        public DateTime Time { get; private set; }

        public async Task LoadInformation()
        {
            var info = await RequestAsync("basic.info").ConfigureAwait(false);
            DefaultEncoding = Languages.TryGetValue((string)info["locale"], out var language) ? language : (string)info["locale"];
            Lan = info["lan"].ToObject<NetworkInfo>() ?? new NetworkInfo();
            WiFi = info["wifi"].ToObject<NetworkInfo>() ?? new NetworkInfo();
            TimeZone = (string)info["timeZone"];
            Time = (DateTime)info["time"];
        }

        /// <summary>Sets the player's language by its code in Languages.</summary>
        public Task SetLocale(string code) => RequestAsync("basic.locale", new { code });

        /// <summary>
        /// Sets the player's clock and zone: currentTime as "yyyy-MM-dd H:mm:ss zzz", timeZoneId an
        /// IANA id.
        /// </summary>
        public Task SetTimeZone(string currentTime, string timeZoneId) =>
            RequestAsync("basic.timeZone", new { time = currentTime, zone = timeZoneId });

        /// <summary>
        /// Renames the player (letters, digits and '-', at most 15) and reads its identity again,
        /// so that ITalvora.Name follows.
        /// </summary>
        public async Task Rename(string ssid, string newName)
        {
            await RequestAsync("basic.rename", new { name = newName }).ConfigureAwait(false);
            await Talvora.LoadInformationAsync().ConfigureAwait(false);
        }

        /// <summary>The player closes every connection and starts again.</summary>
        public Task Restart() => RequestAsync("basic.restart");

        public Task TurnOff() => RequestAsync("basic.turnOff");
    }

    public class NetworkInfo
    {
        public string IPAddress { get; set; }
        public string Netmask { get; set; }
        public string Gateway { get; set; }
        public string Nameserver1 { get; set; }
        public string Nameserver2 { get; set; }
        public string MACAddress { get; set; }

        public bool IsSet() => !string.IsNullOrEmpty(IPAddress);
    }
}

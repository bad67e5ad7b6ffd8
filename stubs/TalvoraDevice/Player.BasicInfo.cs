// Stand-in for the player device: its identity, network, language, clock and power. The start
// language, time zone and network (settings.json: locale, locales, timeZone, network) come from
// settings.json; its addresses are its own (--address) and its MAC address follows from it.
// Rename changes the name it answers with (and in discovery); restart closes every connection;
// turning off stops the player.
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace TalvoraDevice
{
    public sealed partial class Player
    {
        private string _locale;
        private string _timeZone;
        private TimeSpan _clockOffset;

        /// <summary>The MAC address a stand-in at this address has.</summary>
        public static string MacAddressOf(IPAddress address) =>
            "02:54:" + string.Join(":", address.GetAddressBytes().Select(b => b.ToString("X2")));

        [Request("basic.info")]
        private object BasicInfo(Session session, JObject p)
        {
            lock (Gate)
            {
                var zone = TimeZoneInfo.FindSystemTimeZoneById(_timeZone ??= (string)SettingsFile["timeZone"]);
                return new
                {
                    locale = _locale ??= (string)SettingsFile["locale"],
                    lan = NetworkOf(SettingsFile["network"]["lan"]),
                    wifi = NetworkOf(SettingsFile["network"]["wifi"]),
                    timeZone = _timeZone,
                    time = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow + _clockOffset, zone).ToString("s"),
                };
            }
        }

        /// <summary>A network the player is on, with its own addresses; null for one it isn't on.</summary>
        private object NetworkOf(JToken network) => network.Type == JTokenType.Null ? null : new
        {
            ipAddress = Options.Address.ToString(),
            netmask = (string)network["netmask"],
            gateway = (string)network["gateway"],
            nameserver1 = (string)network["nameserver1"],
            nameserver2 = (string)network["nameserver2"],
            macAddress = MacAddressOf(Options.Address),
        };

        [Request("basic.locale")]
        private object BasicLocale(Session session, JObject p)
        {
            var code = (string)p["code"];
            lock (Gate)
            {
                if (!SettingsFile["locales"].Values<string>().Contains(code))
                    throw new DeviceException($"no language {code}");
                _locale = code;
            }
            return null;
        }

        [Request("basic.timeZone")]
        private object BasicTimeZone(Session session, JObject p)
        {
            if (!DateTimeOffset.TryParseExact((string)p["time"], "yyyy-MM-dd H:mm:ss zzz", CultureInfo.InvariantCulture, DateTimeStyles.None, out var time))
                throw new DeviceException($"not a time: {p["time"]}");
            var zone = (string)p["zone"];
            if (!TimeZoneInfo.TryFindSystemTimeZoneById(zone, out _))
                throw new DeviceException($"no time zone {zone}");
            lock (Gate)
            {
                _timeZone = zone;
                _clockOffset = time.UtcDateTime - DateTime.UtcNow;
            }
            return null;
        }

        [Request("basic.rename")]
        private object BasicRename(Session session, JObject p)
        {
            var name = (string)p["name"];
            if (!Regex.IsMatch(name, "^[0-9a-zA-Z-]{1,15}$"))
                throw new DeviceException("a name is 1 to 15 letters, digits or '-'");
            lock (Gate)
                Options.Name = name;
            Console.WriteLine($"the player is now called {name}");
            return null;
        }

        [Request("basic.restart")]
        private object BasicRestart(Session session, JObject p)
        {
            AfterAnswer(() =>
            {
                Push("disconnect", new { });
                Session[] sessions;
                lock (_sessions)
                    sessions = _sessions.ToArray();
                foreach (var s in sessions)
                    s.Dispose();
            });
            return null;
        }

        [Request("basic.turnOff")]
        private object BasicTurnOff(Session session, JObject p)
        {
            AfterAnswer(Dispose);
            return null;
        }

        /// <summary>Runs once the answer has had time to go out.</summary>
        private static void AfterAnswer(Action action) => _ = Task.Delay(100).ContinueWith(_ => action());
    }
}

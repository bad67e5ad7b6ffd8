// Stand-in for the player device: its part for the user's own internet radio stations. It keeps
// the stations added (a name and an http or https address each), names unique; the internet radio
// service's category marked "custom" in streaming.json lists them, as tracks.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace TalvoraDevice
{
    public sealed partial class Player
    {
        private readonly List<(string Name, string Url)> _customRadioStations = new List<(string, string)>();

        [Request("radio.custom.add")]
        private object AddCustomRadioStation(Session session, JObject p)
        {
            var name = ((string)p["name"])?.Trim();
            var url = (string)p["url"];
            if (string.IsNullOrEmpty(name))
                throw new DeviceException("no name");
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                throw new DeviceException("not an http address");
            lock (Gate)
            {
                if (_customRadioStations.Any(s => s.Name == name))
                    throw new DeviceException($"{name} exists");
                _customRadioStations.Add((name, url));
            }
            return new { name, url };
        }

        /// <summary>A station of the user's as a track of a list; null when there is none. Call it under Gate.</summary>
        private JObject CustomRadioStation(string name)
        {
            var (_, url) = _customRadioStations.FirstOrDefault(s => s.Name == name);
            return url == null ? null : new JObject
            {
                ["kind"] = "track",
                ["id"] = name,
                ["title"] = name,
                ["artist"] = url,
                ["favorite"] = false,
                ["streamable"] = true,
            };
        }
    }
}

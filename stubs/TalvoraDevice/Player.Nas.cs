// Stand-in for the player device: the network storage servers it uses (settings.json: nas), each
// with its protocol, address, whether the player reaches it and the folders it shares. Removing a
// server drops it from the list while the stand-in runs.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace TalvoraDevice
{
    public sealed partial class Player
    {
        [Request("nas.list")]
        private object NasList(Session session, JObject p)
        {
            lock (Gate)
            {
                return new
                {
                    servers = SettingsFile["nas"].Select(server => new
                    {
                        name = (string)server["name"],
                        protocol = (string)server["protocol"],
                        ipAddress = (string)server["address"],
                        isReachable = (bool)server["reachable"],
                    }).ToList(),
                };
            }
        }

        [Request("nas.remove")]
        private object NasRemove(Session session, JObject p)
        {
            lock (Gate)
                NasServer(p).Remove();
            return null;
        }

        [Request("nas.folders")]
        private object NasFolders(Session session, JObject p)
        {
            lock (Gate)
                return new { folders = NasServer(p)["folders"].Values<string>().ToList() };
        }

        /// <summary>The server named in the request; call under Gate.</summary>
        private JToken NasServer(JObject p) =>
            SettingsFile["nas"].FirstOrDefault(s => (string)s["name"] == (string)p["name"])
                ?? throw new DeviceException($"no NAS {p["name"]}");
    }
}

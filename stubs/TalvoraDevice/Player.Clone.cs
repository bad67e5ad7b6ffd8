// Stand-in for the player device: cloning. Asked by a phone (clone.start), the player sends its
// library, playlists and settings to the target player over the target's control port, on behalf
// of that phone; the target (clone.receive) takes them if the phone is registered with it: the
// library and playlists replace its own, and each setting its model has takes the source's value
// where allowed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TalvoraDevice
{
    public sealed partial class Player
    {
        [Request("clone.start")]
        private async Task<object> CloneStart(Session session, JObject p)
        {
            JToken content;
            lock (Gate)
            {
                content = JToken.FromObject(new
                {
                    phone = (string)p["phone"],
                    albums = Albums.ToList(),
                    songs = Songs.ToList(),
                    playlists = _playlists.Select(l => new { name = l.Name, paths = l.Paths }).ToList(),
                    settings = Settings,
                });
            }

            using var target = new TcpClient();
            await target.ConnectAsync((string)p["address"], (int)p["port"]);
            var stream = target.GetStream();
            var request = JsonConvert.SerializeObject(new { id = 1, method = "clone.receive", @params = content }) + "\n";
            await stream.WriteAsync(Encoding.UTF8.GetBytes(request));
            var answer = JObject.Parse(await new StreamReader(stream, Encoding.UTF8).ReadLineAsync());
            if (answer["error"] != null)
                throw new DeviceException($"the target refused: {answer["error"]}");
            Console.WriteLine($"{Options.Name} cloned onto {p["address"]}:{p["port"]}");
            return null;
        }

        [Request("clone.receive")]
        private object CloneReceive(Session session, JObject p)
        {
            lock (Gate)
            {
                if (!_pairedPhones.Contains((string)p["phone"]))
                    throw new DeviceException("this phone is not registered");
                var songs = p["songs"].ToObject<LibrarySong[]>();
                foreach (var song in songs)
                    song.Added = DateTime.Today.AddDays(-song.AddedDaysAgo);
                Albums.Clear();
                Albums.AddRange(p["albums"].ToObject<LibraryAlbum[]>());
                Songs.Clear();
                Songs.AddRange(songs);
                LibraryChanged();
                _playlists.Clear();
                _playlists.AddRange(p["playlists"].Select(l => ((string)l["name"], l["paths"].ToObject<List<string>>())));
                PushPlaylistNames();

                var settings = new JObject();
                foreach (var (name, value) in (JObject)p["settings"])
                {
                    if (Settings.ContainsKey(name) && Settings[name].Type == value.Type
                        && (!_choices.TryGetValue(name, out var allowed) || allowed.Any(a => JToken.DeepEquals(a, value))))
                        settings[name] = value;
                }
                ApplySettings(settings);
            }
            return null;
        }
    }
}

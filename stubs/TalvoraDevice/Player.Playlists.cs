// Stand-in for the player device: its part for playlists. Named playlists of song paths, and the
// songs played last (each once, the latest first, up to 2000); either can become the queue. A change
// of the names is pushed to the connected phones as "playlists".
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace TalvoraDevice
{
    public sealed partial class Player
    {
        private const int RecentlyPlayedMax = 2000;

        private readonly List<(string Name, List<string> Paths)> _playlists = new List<(string, List<string>)>();
        private readonly List<string> _recentlyPlayed = new List<string>();

        [Request("playlist.names")]
        private object PlaylistNames(Session session, JObject p)
        {
            lock (Gate)
                return _playlists.Select(l => l.Name).ToList();
        }

        /// <summary>Adds songs to the end of a playlist, making it if there is none of that name.</summary>
        [Request("playlist.add")]
        private object PlaylistAdd(Session session, JObject p)
        {
            var name = (string)p["name"];
            var paths = p["paths"].ToObject<List<string>>();
            lock (Gate)
            {
                var unknown = paths.FirstOrDefault(path => SongForQueue(path) == null);
                if (unknown != null)
                    throw new DeviceException($"no song at {unknown}");
                var index = _playlists.FindIndex(l => l.Name == name);
                if (index < 0)
                {
                    _playlists.Add((name, new List<string>(paths)));
                    PushPlaylistNames();
                }
                else
                    _playlists[index].Paths.AddRange(paths);
            }
            return null;
        }

        [Request("playlist.remove")]
        private object PlaylistRemove(Session session, JObject p)
        {
            lock (Gate)
            {
                if (_playlists.RemoveAll(l => l.Name == (string)p["name"]) == 0)
                    throw new DeviceException($"no playlist {(string)p["name"]}");
                PushPlaylistNames();
            }
            return null;
        }

        /// <summary>The queue becomes the named playlist, or the songs played last when no name is
        /// given, and plays.</summary>
        [Request("playlist.load")]
        private object PlaylistLoad(Session session, JObject p)
        {
            var name = (string)p["name"];
            lock (Gate)
            {
                var paths = name == null ? _recentlyPlayed.ToList() : _playlists.FirstOrDefault(l => l.Name == name).Paths?.ToList()
                    ?? throw new DeviceException($"no playlist {name}");
                return QueueAdd(session, new JObject { ["paths"] = new JArray(paths), ["position"] = "replace" });
            }
        }

        private void AddRecentlyPlayed(string path)
        {
            _recentlyPlayed.Remove(path);
            _recentlyPlayed.Insert(0, path);
            if (_recentlyPlayed.Count > RecentlyPlayedMax)
                _recentlyPlayed.RemoveAt(RecentlyPlayedMax);
        }

        private void PushPlaylistNames() => Push("playlists", new { names = _playlists.Select(l => l.Name) });
    }
}

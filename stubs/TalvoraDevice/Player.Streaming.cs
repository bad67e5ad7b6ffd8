// Stand-in for the player device: streaming services. The player holds one account per service
// (logged in with a user and password from streaming.json) and answers for its catalogue: the
// category titles per view, lists a page at a time (the data's pageSize), items by id, keyword
// search, bios, radio stations; favourites and own playlists are kept per account. A login or
// logout is pushed to the connected phones as "streaming.account". My Library: a service's tracks
// added to the player's library (their paths "SERVICE://track/ID"), and removed from it. A
// service's track can be queued by its path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace TalvoraDevice
{
    public sealed partial class Player
    {
        private JObject _streaming;
        /// <summary>The account logged in, per service.</summary>
        private readonly Dictionary<string, JObject> _streamingLogins = new Dictionary<string, JObject>();

        /// <summary>The orders an account's favourites can be listed in, per kind; the first is newest first.</summary>
        private static readonly Dictionary<string, string[]> FavoriteOrderings = new Dictionary<string, string[]>
        {
            ["track"] = new[] { "DateAdded", "Title", "Artist", "Album" },
            ["album"] = new[] { "DateAdded", "Title", "Artist", "Year" },
            ["artist"] = new[] { "DateAdded", "Title" },
            ["playlist"] = new[] { "DateAdded", "Title" },
        };

        private JObject Streaming => _streaming ??= JObject.Parse(File.ReadAllText(DataFile("streaming.json")));

        private JObject Catalogue(JObject p) =>
            (JObject)Streaming["services"][(string)p["service"]] ?? throw new DeviceException($"no service {p["service"]}");

        private JObject Account(JObject p)
        {
            Catalogue(p);
            return _streamingLogins.TryGetValue((string)p["service"], out var account) ? account : throw new DeviceException("not logged in");
        }

        private object AccountInfo(string service, JObject account) => new
        {
            service,
            user = (string)account["user"],
            quality = (string)account["quality"],
            titles = Streaming["services"][service]["categories"].Select(c => new
            {
                view = (string)c["view"],
                title = (string)c["title"],
                kind = (string)c["kind"] ?? (string)c["favorites"] ?? "playlist",
                orderings = c["favorites"] == null ? null : FavoriteOrderings[(string)c["favorites"]],
            }),
        };

        [Request("streaming.accounts")]
        private object StreamingAccounts(Session session, JObject p)
        {
            lock (Gate)
                return _streamingLogins.Select(l => AccountInfo(l.Key, l.Value)).ToList();
        }

        [Request("streaming.login")]
        private object StreamingLogin(Session session, JObject p)
        {
            var service = (string)p["service"];
            object info;
            lock (Gate)
            {
                var account = Catalogue(p)["accounts"].Cast<JObject>().FirstOrDefault(a => (string)a["user"] == (string)p["user"]);
                if (account == null || (string)account["password"] != (string)p["password"])
                    throw new DeviceException("wrong user or password");
                _streamingLogins[service] = account;
                info = AccountInfo(service, account);
            }
            Push("streaming.account", new { service, account = info });
            return info;
        }

        /// <summary>Logs in the accounts the options name, as a phone would.</summary>
        private void LogInFromOptions()
        {
            foreach (var login in Options.Logins.Select(l => l.Split(':', 3)))
                StreamingLogin(null, new JObject { ["service"] = login[0], ["user"] = login[1], ["password"] = login[2] });
        }

        [Request("streaming.logout")]
        private object StreamingLogout(Session session, JObject p)
        {
            var service = (string)p["service"];
            lock (Gate)
                _streamingLogins.Remove(service);
            Push("streaming.account", new { service, account = (object)null });
            return null;
        }

        [Request("streaming.list")]
        private object StreamingList(Session session, JObject p)
        {
            lock (Gate)
            {
                var (title, kind, ids, favorites) = StreamingListOf(p);
                var offset = (int)p["offset"];
                var size = (int)Streaming["pageSize"];
                return new
                {
                    title,
                    favorites,
                    total = ids.Count,
                    items = ids.Skip(offset).Take(size).Select(id => StreamingItem(p, kind, id)).ToList(),
                };
            }
        }

        /// <summary>The list a request names: its title, the kind of its items and their ids.</summary>
        private (string, string, List<string>, bool) StreamingListOf(JObject p)
        {
            var catalogue = Catalogue(p);
            var account = Account(p);
            var id = (string)p["id"];
            switch ((string)p["list"])
            {
                case "category":
                    var category = catalogue["categories"].First(c => (string)c["view"] == (string)p["view"] && (string)c["title"] == (string)p["title"]);
                    if (category["favorites"] != null)
                    {
                        var kind = (string)category["favorites"];
                        return ((string)category["title"], kind, Sorted(p, kind, Favorites(account, kind), (string)p["order"]), true);
                    }
                    if (category["custom"] != null)
                        return ((string)category["title"], "station", _customRadioStations.Select(c => c.Name).ToList(), false);
                    if (category["own"] != null)
                        return ((string)category["title"], "playlist", OwnPlaylists(account).Select(o => (string)o["id"]).ToList(), false);
                    return ((string)category["title"], (string)category["kind"], Ids(category["items"]), false);
                case "album-tracks":
                    return ((string)Find(p, "album", id)["title"], "track", Ids(Where(catalogue, "tracks", "album", id)), false);
                case "playlist-tracks":
                    return ((string)Find(p, "playlist", id)["name"], "track", Ids(Find(p, "playlist", id)["tracks"]), false);
                case "artist-albums":
                    return ((string)Find(p, "artist", id)["name"], "album", Ids(Where(catalogue, "albums", "artist", id)), false);
                case "artist-tracks":
                    return ((string)Find(p, "artist", id)["name"], "track", Ids(Where(catalogue, "tracks", "artist", id)), false);
                case "similar-artists":
                    return ((string)Find(p, "artist", id)["name"], "artist", Ids(Find(p, "artist", id)["similar"]), false);
                case "genre-albums":
                    var genres = GenreAndSubGenres(catalogue, id);
                    return ((string)Find(p, "genre", id)["name"], "album", Ids(catalogue["albums"].Where(a => genres.Contains((string)a["genre"]))), false);
                case "genre-tracks":
                    var albums = GenreAndSubGenres(catalogue, id).SelectMany(g => Ids(Where(catalogue, "albums", "genre", g))).ToHashSet();
                    return ((string)Find(p, "genre", id)["name"], "track", Ids(catalogue["tracks"].Where(t => albums.Contains((string)t["album"]))), false);
                case "genre-playlists":
                    return ((string)Find(p, "genre", id)["name"], "playlist", Ids(Where(catalogue, "playlists", "genre", id)), false);
                case "subgenres":
                    return ((string)Find(p, "genre", id)["name"], "genre", Ids(Find(p, "genre", id)["subGenres"]), false);
                case "track-radio":
                case "artist-radio":
                    var seed = ((string)p["list"]).Replace("-radio", ":") + id;
                    var radio = catalogue["radios"]?.FirstOrDefault(r => (string)r["seed"] == seed);
                    return ("Radio", "track", radio == null ? new List<string>() : Ids(radio["tracks"]), false);
                case "search":
                    return ((string)p["keyword"], (string)p["kind"], Search(p, (string)p["kind"], (string)p["keyword"]), false);
                default:
                    throw new DeviceException($"no list {p["list"]}");
            }
        }

        /// <summary>Favourites in an order: as added (newest first), by title or name, artist, album, or year (newest first).</summary>
        private List<string> Sorted(JObject p, string kind, List<string> ids, string order)
        {
            var items = ids.Select(id => StreamingItem(p, kind, id));
            var sorted = order switch
            {
                "Title" => items.OrderBy(i => (string)(i["title"] ?? i["name"]), StringComparer.OrdinalIgnoreCase),
                "Artist" => items.OrderBy(i => (string)i["artist"], StringComparer.OrdinalIgnoreCase),
                "Album" => items.OrderBy(i => (string)i["album"], StringComparer.OrdinalIgnoreCase),
                "Year" => items.OrderByDescending(i => (int)i["year"]),
                _ => items,
            };
            return Ids(sorted);
        }

        private static List<string> Ids(IEnumerable<JToken> items) =>
            items.Select(i => i.Type == JTokenType.String ? (string)i : (string)i["id"]).ToList();

        private static IEnumerable<JToken> Where(JObject catalogue, string items, string field, string value) =>
            catalogue[items].Where(i => (string)i[field] == value);

        private static HashSet<string> GenreAndSubGenres(JObject catalogue, string id)
        {
            var genre = catalogue["genres"].First(g => (string)g["id"] == id);
            return new HashSet<string>(Ids(genre["subGenres"] ?? new JArray())) { id };
        }

        private static List<string> Favorites(JObject account, string kind)
        {
            var favorites = (JObject)(account["favorites"] ??= new JObject());
            return Ids(favorites[kind] ??= new JArray());
        }

        private static JArray OwnPlaylists(JObject account)
        {
            var own = (JArray)(account["playlists"] ??= new JArray());
            foreach (var playlist in own.Where(o => o["id"] == null))
                playlist["id"] = "own-" + (string)account["user"] + "-" + (string)playlist["name"];
            return own;
        }

        /// <summary>An item of the catalogue, or one of the account's own playlists; null when there is none.</summary>
        private JObject Find(JObject p, string kind, string id)
        {
            var item = Catalogue(p)[kind + "s"]?.FirstOrDefault(i => (string)i["id"] == id)
                ?? (kind == "playlist" ? OwnPlaylists(Account(p)).FirstOrDefault(o => (string)o["id"] == id) : null);
            return (JObject)item;
        }

        /// <summary>The items of a kind whose own words or whose artist's or album's name hold the keyword.</summary>
        private List<string> Search(JObject p, string kind, string keyword)
        {
            string Name(string of, JToken id) => (string)Find(p, of, (string)id)?[of == "artist" ? "name" : "title"];
            IEnumerable<string> Words(JToken i) => kind switch
            {
                "track" => new[] { (string)i["title"], Name("artist", i["artist"]), Name("album", i["album"]) },
                "album" => new[] { (string)i["title"], Name("artist", i["artist"]) },
                "playlist" => new[] { (string)i["name"], (string)i["description"] },
                _ => new[] { (string)i["name"] },
            };
            return Ids(Catalogue(p)[kind + "s"].Where(i => Words(i).Any(w => w != null && w.Contains(keyword, StringComparison.OrdinalIgnoreCase))));
        }

        /// <summary>An item as the phone gets it: its fields, the names it refers to, and the account's marks.</summary>
        private JObject StreamingItem(JObject p, string kind, string id)
        {
            if (kind == "station")
                return CustomRadioStation(id);
            var item = Find(p, kind, id);
            if (item == null)
                return null;
            var account = Account(p);
            var catalogue = Catalogue(p);
            var image = (string)item["image"];
            var json = new JObject
            {
                ["kind"] = kind,
                ["id"] = id,
                ["favorite"] = Favorites(account, kind).Contains(id),
            };
            switch (kind)
            {
                case "track":
                    var album = Find(p, "album", (string)item["album"]);
                    image = (string)album["image"];
                    json["title"] = item["title"];
                    json["artistId"] = item["artist"];
                    json["artist"] = Find(p, "artist", (string)item["artist"])["name"];
                    json["albumId"] = item["album"];
                    json["album"] = album["title"];
                    foreach (var field in new[] { "duration", "format", "sampleRate", "bitWidth", "bitrate", "size", "streamable" })
                        json[field] = item[field];
                    break;
                case "album":
                    json["title"] = item["title"];
                    json["artistId"] = item["artist"];
                    json["artist"] = item["artist"].Type == JTokenType.Null ? "Various Artists" : Find(p, "artist", (string)item["artist"])["name"];
                    json["year"] = item["year"];
                    break;
                case "artist":
                    json["name"] = item["name"];
                    json["tracks"] = Where(catalogue, "tracks", "artist", id).Count();
                    json["similar"] = item["similar"].Count();
                    break;
                case "playlist":
                    json["name"] = item["name"];
                    json["description"] = item["description"];
                    json["mix"] = (bool?)item["mix"] ?? false;
                    json["tracks"] = item["tracks"].Count();
                    json["own"] = OwnPlaylists(account).Contains(item);
                    break;
                case "genre":
                    json["name"] = item["name"];
                    break;
            }
            json["image"] = image == null ? null : image + "_150.jpg";
            json["imageMedium"] = image == null ? null : image + "_320.jpg";
            json["imageLarge"] = image == null ? null : image + "_640.jpg";
            return json;
        }

        /// <summary>
        /// A service's track as the queue takes it (its path "SERVICE://track/ID"), while its
        /// service is logged in, or one of the user's radio stations where the service lists them
        /// (its name as the ID; a live stream, without duration); null for any other path. Call it under Gate.
        /// </summary>
        private JObject StreamingTrackForQueue(string path)
        {
            var separator = path.IndexOf("://track/", StringComparison.Ordinal);
            var service = separator < 0 ? null : path.Substring(0, separator);
            if (service == null || !_streamingLogins.ContainsKey(service))
                return null;
            var p = new JObject { ["service"] = service };
            var id = path.Substring(separator + "://track/".Length);
            return StreamingItem(p, "track", id)
                ?? (Catalogue(p)["categories"].Any(c => c["custom"] != null) ? CustomRadioStation(id) : null);
        }

        [Request("streaming.get")]
        private object StreamingGet(Session session, JObject p)
        {
            lock (Gate)
                return StreamingItem(p, (string)p["kind"], (string)p["id"]);
        }

        /// <summary>The artist's bio, its {artist:ID} and {album:ID} marks written [artist=ID]Name[/artist].</summary>
        [Request("streaming.bio")]
        private object StreamingBio(Session session, JObject p)
        {
            lock (Gate)
            {
                Account(p);
                var bio = (string)Find(p, "artist", (string)p["id"])?["bio"] ?? "";
                return System.Text.RegularExpressions.Regex.Replace(bio, @"\{(artist|album):([^}]+)\}", m =>
                {
                    var (kind, id) = (m.Groups[1].Value, m.Groups[2].Value);
                    var name = (string)Find(p, kind, id)[kind == "artist" ? "name" : "title"];
                    return $"[{kind}={id}]{name}[/{kind}]";
                });
            }
        }

        [Request("streaming.favorite")]
        private object StreamingFavorite(Session session, JObject p)
        {
            lock (Gate)
            {
                var (kind, id) = ((string)p["kind"], (string)p["id"]);
                if (Find(p, kind, id) == null)
                    throw new DeviceException($"no {kind} {id}");
                var account = Account(p);
                Favorites(account, kind);
                var favorites = (JArray)account["favorites"][kind];
                favorites.FirstOrDefault(f => (string)f == id)?.Remove();
                if ((bool)p["favorite"])
                    favorites.Insert(0, id);
                return null;
            }
        }

        [Request("streaming.playlist.delete")]
        private object StreamingPlaylistDelete(Session session, JObject p)
        {
            lock (Gate)
            {
                var playlist = OwnPlaylists(Account(p)).FirstOrDefault(o => (string)o["id"] == (string)p["id"])
                    ?? throw new DeviceException("not an own playlist");
                playlist.Remove();
                return null;
            }
        }

        /// <summary>Adds a track, album or playlist's tracks to the library; "related" adds a track's whole album.</summary>
        [Request("library.streaming.add")]
        private object AddToMyLibrary(Session session, JObject p)
        {
            lock (Gate)
            {
                var catalogue = Catalogue(p);
                Account(p);
                var (kind, id) = ((string)p["kind"], (string)p["id"]);
                var item = Find(p, kind, id) ?? throw new DeviceException($"no {kind} {id}");
                var tracks = kind switch
                {
                    "track" when (bool)p["related"] => Ids(Where(catalogue, "tracks", "album", (string)item["album"])),
                    "track" => new List<string> { id },
                    "album" => Ids(Where(catalogue, "tracks", "album", id)),
                    _ => Ids(item["tracks"]),
                };
                foreach (var track in tracks.Select(t => Find(p, "track", t)))
                    AddToLibrary(p, track);
            }
            Push("database.updated", new { reason = "library" });
            return null;
        }

        private void AddToLibrary(JObject p, JObject track)
        {
            var path = $"{p["service"]}://track/{track["id"]}";
            if (Songs.Any(s => s.Path == path))
                return;
            var album = Find(p, "album", (string)track["album"]);
            var artist = (string)Find(p, "artist", (string)track["artist"])["name"];
            var albumArtist = album["artist"].Type == JTokenType.Null ? "Various Artists" : (string)Find(p, "artist", (string)album["artist"])["name"];
            var libraryAlbum = Albums.FirstOrDefault(a => a.Title == (string)album["title"] && a.Artist == albumArtist);
            if (libraryAlbum == null)
            {
                libraryAlbum = new LibraryAlbum { Id = Albums.Max(a => a.Id) + 1, Title = (string)album["title"], Artist = albumArtist, Year = (int)album["year"] };
                Albums.Add(libraryAlbum);
            }
            Songs.Add(new LibrarySong
            {
                Id = Songs.Max(s => s.Id) + 1,
                Title = (string)track["title"],
                Artists = new List<string> { artist },
                Album = libraryAlbum.Id,
                Genre = (string)Find(p, "genre", (string)album["genre"])["name"],
                Year = libraryAlbum.Year,
                Disc = 1,
                Track = Ids(Where(Catalogue(p), "tracks", "album", (string)album["id"])).IndexOf((string)track["id"]) + 1,
                Duration = (int)track["duration"],
                Format = (string)track["format"],
                SampleRate = (int)track["sampleRate"],
                BitWidth = (int)track["bitWidth"],
                Bitrate = (int)track["bitrate"],
                Size = (long)track["size"],
                Added = DateTime.Now,
                Path = path,
            });
        }

        /// <summary>Removes a service's tracks from the library, and their albums left empty.</summary>
        [Request("library.streaming.remove")]
        private object RemoveFromMyLibrary(Session session, JObject p)
        {
            lock (Gate)
            {
                var paths = p["paths"].Select(t => (string)t).Where(t => t.Contains("://")).ToHashSet();
                Songs.RemoveAll(s => paths.Contains(s.Path));
                Albums.RemoveAll(a => Songs.All(s => s.Album != a.Id));
            }
            Push("database.updated", new { reason = "library" });
            return null;
        }
    }
}

// Stand-in for the player device: its part for the library. Its songs and albums come from
// library.json in its data folder; ratings and new folders are kept in memory while it runs. It
// serves its database over HTTP (GET /db/library.json: songs, albums with small covers, folder
// filters) and its covers (GET /cover/ALBUM/front|back, 1x1 pictures of the colour the data
// gives), and pushes "database.updated" when its library changes. Its disks' folders are those
// holding its songs, and those created.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TalvoraDevice
{
    public sealed partial class Player
    {
        private const string Root = "/";
        private readonly HashSet<string> _createdFolders = new HashSet<string>();
        private LibraryFile _library;

        /// <summary>The library's songs, read from library.json on first use; changes go under Gate.</summary>
        public List<LibrarySong> Songs => Library.Songs;

        public List<LibraryAlbum> Albums => Library.Albums;

        private LibraryFile Library
        {
            get
            {
                lock (Gate)
                    return _library ??= LibraryFile.Load(DataFile("library.json"));
            }
        }

        public LibrarySong FindSong(int id) => Songs.FirstOrDefault(s => s.Id == id);

        [Http("db")]
        private byte[] Database(string file)
        {
            if (file != "library.json")
                return null;
            lock (Gate)
            {
                var database = new
                {
                    folderFilters = Folders().Where(f => f.Count(c => c == '/') == 2).Select(Name).Distinct().OrderBy(n => n, StringComparer.Ordinal),
                    albums = Albums.Select(a => new
                    {
                        id = a.Id,
                        title = a.Title,
                        artist = a.Artist,
                        year = a.Year,
                        thumbnail = a.Cover == null ? null : Bitmap(a.Cover),
                        hasBackCover = a.BackCover != null,
                    }),
                    songs = Songs.Select(s => new
                    {
                        id = s.Id,
                        title = s.Title,
                        artists = s.Artists,
                        album = s.Album,
                        composer = s.Composer,
                        conductor = s.Conductor,
                        genre = s.Genre,
                        disc = s.Disc,
                        track = s.Track,
                        duration = s.Duration,
                        format = s.Format,
                        sampleRate = s.SampleRate,
                        bitWidth = s.BitWidth,
                        mqa = s.Mqa,
                        bitrate = s.Bitrate,
                        size = s.Size,
                        added = s.Added,
                        path = s.Path,
                        rating = s.Rating,
                    }),
                };
                return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(database));
            }
        }

        /// <summary>GET /cover/ALBUM/front or /cover/ALBUM/back.</summary>
        [Http("cover")]
        private byte[] Cover(string path)
        {
            var parts = path.Split('/');
            lock (Gate)
            {
                var album = Albums.FirstOrDefault(a => a.Id.ToString() == parts[0]);
                var colour = parts.ElementAtOrDefault(1) switch
                {
                    "front" => album?.Cover,
                    "back" => album?.BackCover,
                    _ => null,
                };
                return colour == null ? null : Bitmap(colour);
            }
        }

        [Request("library.rate")]
        private object Rate(Session session, JObject p)
        {
            lock (Gate)
            {
                var song = FindSong((int)p["song"]) ?? throw new DeviceException("no such song");
                song.Rating = (byte)p["rating"];
                // The queue describes the library's song: its entries take the new rating.
                foreach (var entry in _queue.Where(e => e.Path == song.Path))
                    entry.Song["rating"] = song.Rating;
            }
            Push(DatabaseUpdatedEvent, new { reason = "rating" });
            return null;
        }

        /// <summary>The folders and the songs' files in a folder; "/" lists the disks.</summary>
        [Request("folders.list")]
        private object ListFolder(Session session, JObject p)
        {
            var path = (string)p["path"];
            lock (Gate)
            {
                var folders = Folders();
                if (path != Root && !folders.Contains(path))
                    throw new DeviceException("no such folder");
                return new
                {
                    folders = folders.Where(f => Parent(f) == path).Select(Name).OrderBy(n => n, StringComparer.Ordinal).ToList(),
                    files = Songs.Select(s => s.Path).Where(f => Parent(f) == path).Select(Name).OrderBy(n => n, StringComparer.Ordinal).ToList(),
                };
            }
        }

        /// <summary>A new folder in a folder of a disk (not a new disk).</summary>
        [Request("folders.create")]
        private object CreateFolder(Session session, JObject p)
        {
            var path = (string)p["path"];
            var name = (string)p["name"];
            lock (Gate)
            {
                var folders = Folders();
                if (!folders.Contains(path))
                    throw new DeviceException("no such folder");
                if (string.IsNullOrWhiteSpace(name) || name.Contains('/'))
                    throw new DeviceException("not a folder name");
                if (!folders.Add(path + "/" + name))
                    throw new DeviceException("the folder is there already");
                _createdFolders.Add(path + "/" + name);
            }
            Push(DatabaseUpdatedEvent, new { reason = "folder" });
            return null;
        }

        /// <summary>Every folder of the disks, by its full path: those holding songs or created, and the folders above them (a service's songs in the library are on no disk).</summary>
        private HashSet<string> Folders() =>
            Songs.Where(s => s.Path.StartsWith(Root)).Select(s => Parent(s.Path)).Concat(_createdFolders).SelectMany(Ancestors).ToHashSet();

        private static IEnumerable<string> Ancestors(string folder)
        {
            for (; folder != Root; folder = Parent(folder))
                yield return folder;
        }

        private static string Parent(string path)
        {
            var slash = path.LastIndexOf('/');
            return slash == 0 ? Root : path.Substring(0, slash);
        }

        private static string Name(string path) => path.Substring(path.LastIndexOf('/') + 1);

        /// <summary>A picture of one pixel of the colour (RRGGBB), as a BMP file.</summary>
        private static byte[] Bitmap(string colour)
        {
            var rgb = Convert.FromHexString(colour);
            using var file = new MemoryStream();
            using var writer = new BinaryWriter(file);
            writer.Write(Encoding.ASCII.GetBytes("BM"));
            writer.Write(58);
            writer.Write(0);
            writer.Write(54);
            writer.Write(40);
            writer.Write(1);
            writer.Write(1);
            writer.Write((short)1);
            writer.Write((short)24);
            writer.Write(0);
            writer.Write(4);
            writer.Write(2835);
            writer.Write(2835);
            writer.Write(0);
            writer.Write(0);
            writer.Write(new byte[] { rgb[2], rgb[1], rgb[0], 0 });
            writer.Flush();
            return file.ToArray();
        }
    }

    public class LibraryFile
    {
        public List<LibraryAlbum> Albums { get; set; } = new List<LibraryAlbum>();
        public List<LibrarySong> Songs { get; set; } = new List<LibrarySong>();

        public static LibraryFile Load(string path)
        {
            var library = JsonConvert.DeserializeObject<LibraryFile>(File.ReadAllText(path));
            foreach (var song in library.Songs)
                song.Added = DateTime.Today.AddDays(-song.AddedDaysAgo);
            return library;
        }
    }

    public class LibraryAlbum
    {
        public int Id { get; set; }
        public string Title { get; set; }
        /// <summary>The album artist.</summary>
        public string Artist { get; set; }
        public int Year { get; set; }
        /// <summary>The front cover's colour (RRGGBB), or null for none.</summary>
        public string Cover { get; set; }
        public string BackCover { get; set; }
    }

    public class LibrarySong
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public List<string> Artists { get; set; } = new List<string>();
        /// <summary>The album's id.</summary>
        public int Album { get; set; }
        public string Composer { get; set; }
        public string Conductor { get; set; }
        public string Genre { get; set; }
        public int Year { get; set; }
        public int Disc { get; set; }
        public int Track { get; set; }
        /// <summary>Seconds.</summary>
        public int Duration { get; set; }
        public string Format { get; set; }
        /// <summary>Hz.</summary>
        public int SampleRate { get; set; }
        /// <summary>Bits per sample; for DSD the DSD rate (64, 128, ...).</summary>
        public int BitWidth { get; set; }
        public bool Mqa { get; set; }
        /// <summary>kbps.</summary>
        public int Bitrate { get; set; }
        public long Size { get; set; }
        /// <summary>How long before the player starts the song was added; Added is computed from it.</summary>
        public int AddedDaysAgo { get; set; }
        [JsonIgnore]
        public DateTime Added { get; set; }
        /// <summary>The file's full path on the player's disks.</summary>
        public string Path { get; set; }
        public string Lyrics { get; set; }
        /// <summary>0 to 5 stars, 0 for none.</summary>
        public byte Rating { get; set; }
    }
}

// Stand-in for the player device: its part for the library. Its songs and albums come from
// library.json in its data folder; ratings are kept in memory while it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace TalvoraDevice
{
    public sealed partial class Player
    {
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

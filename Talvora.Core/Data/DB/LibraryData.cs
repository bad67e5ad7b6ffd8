/*
 * Loads the player's library file into memory, links its records together, and then answers
 * lookups and filter checks against it. Parse deserializes songs and albums, ties each song to its
 * album, and builds artists, composers, conductors and genres from the names the songs carry, so
 * those four lists exist only after Parse. The filter methods decide whether one song matches the
 * user's folder, date, audio and rating choices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Talvora.Core.Contents;
using Talvora.Core.Player;

namespace Talvora.Core.Data.DB
{
    /// <summary>
    /// The database the player serves (library.json: its songs, albums with small covers and folder
    /// filters), in memory, with the artists, composers, conductors and genres its songs name.
    /// </summary>
    internal sealed class LibraryData
    {
        /// <summary>
        /// These group all rate flags, plain and MQA, and both bit widths; they tell whether the
        /// filter sets any rate or any width at all.
        /// </summary>
        private const AudioPropertyFilter Rates = AudioPropertyFilter.All_Pcm | AudioPropertyFilter.All_Mqa;
        private const AudioPropertyFilter Bits = AudioPropertyFilter.Bit16 | AudioPropertyFilter.Bit24;

        public List<SongFromDB> Songs { get; set; }
        public List<AlbumFromDB> Albums { get; set; }
        public List<string> FolderFilters { get; set; }
        [JsonIgnore]
        public List<ArtistFromDB> Artists { get; private set; }
        [JsonIgnore]
        public List<ComposerFromDB> Composers { get; private set; }
        [JsonIgnore]
        public List<ConductorFromDB> Conductors { get; private set; }
        [JsonIgnore]
        public List<GenreFromDB> Genres { get; private set; }
        [JsonIgnore]
        public TalvoraClient Client { get; private set; }

        public static LibraryData Parse(string json, TalvoraClient client)
        {
            var data = JsonConvert.DeserializeObject<LibraryData>(json);
            data.Client = client;
            // Album ids must be unique, or ToDictionary throws.
            var albums = data.Albums.ToDictionary(a => a.dbID);
            foreach (var album in data.Albums)
                album.Library = data;
            foreach (var song in data.Songs)
            {
                song.Library = data;
                // Every song's album id must name an album in the file, or the dictionary lookup
                // throws. Songs join their album's SongList in file order, and LoadSongs sorts
                // them later.
                song.Album = albums[song.AlbumId];
                song.Album.SongList.Add(song);
            }
            // A song is grouped under each of its artists, so a song with two artists counts for
            // both.
            data.Artists = Group<ArtistFromDB>(data.Songs.SelectMany(s => s.Artists.Select(name => (name, s))), (s, a) => s.ArtistItems.Add(a));
            data.Composers = Group<ComposerFromDB>(data.Songs.Select(s => (s.Composer, s)), (s, c) => s.ComposerItem = c);
            data.Conductors = Group<ConductorFromDB>(data.Songs.Select(s => (s.Conductor, s)), (s, c) => s.ConductorItem = c);
            data.Genres = Group<GenreFromDB>(data.Songs.Select(s => (s.Genre, s)), (s, g) => s.GenreItem = g);
            return data;
        }

        /// <summary>One item per name, numbered in name order, each with its songs.</summary>
        private static List<T> Group<T>(IEnumerable<(string Name, SongFromDB Song)> names, Action<SongFromDB, T> link) where T : NamedItem, new()
        {
            // Empty and null names are dropped before numbering, so ids run 1, 2, 3 without gaps.
            // Sorting is ordinal: the names "b", "A", "b" give A as 1 and b as 2 with two songs,
            // because upper-case letters sort before lower-case ones.
            var items = names.Where(n => !string.IsNullOrEmpty(n.Name))
                .GroupBy(n => n.Name)
                .OrderBy(g => g.Key, StringComparer.Ordinal)
                .Select((g, i) =>
                {
                    var item = new T { dbID = i + 1, Name = g.Key };
                    foreach (var (_, song) in g)
                    {
                        item.SongList.Add(song);
                        // link gives the song its reference back to the item, so song and item
                        // point at each other.
                        link(song, item);
                    }
                    return item;
                });
            // The query is lazy; ToList runs it once, so each song is linked exactly once.
            return items.ToList();
        }

        /// <summary>The section of a name: its first letter, upper-case, or "#".</summary>
        public static string KeyOf(string name) =>
            !string.IsNullOrEmpty(name) && char.IsLetter(name[0]) ? char.ToUpperInvariant(name[0]).ToString() : "#";

        /// <summary>
        /// A linear search that returns null when no song has that id.
        /// </summary>
        public SongFromDB SongById(int id) => Songs.FirstOrDefault(s => s.dbID == id);

        public SongFromDB SongByPath(string path) => Songs.FirstOrDefault(s => s.ItemPath == path);

        /// <summary>Whether the filter says anything of songs (all but QueryString).</summary>
        public static bool HasSongCriteria(DataFilter filter) => filter.Keys.Any(k => k != FilterTypes.QueryString);

        /// <summary>Whether a song passes the filter's folder, date, audio and rating criteria.</summary>
        public bool Passes(SongFromDB song, DataFilter filter)
        {
            // tab is a 1-based index into FolderFilters, compared with the third segment of the
            // path. "/music/Rock/a.flac" splits into "", "music", "Rock" and "a.flac", so tab 1
            // passes it only when FolderFilters[0] is "Rock".
            if (filter.TryGetValue(FilterTypes.Folder, out var tab) && song.ItemPath.Split('/').ElementAtOrDefault(2) != FolderFilters.ElementAtOrDefault((int)tab - 1))
                return false;
            // AddedDateFilter counts days back from today's midnight: with 7, songs added before
            // the date a week ago fail. A value of 0 turns the check off.
            if (filter.AddedDateFilter > 0 && song.Added < DateTime.Today.AddDays(-filter.AddedDateFilter))
                return false;
            var audio = filter.AudioPropertyFilter;
            // A filter with no audio flags at all skips the audio check.
            if (audio != 0 && !PassesAudio(song, audio))
                return false;
            var rating = filter.RatingFilter;
            // Rating 0 means unrated; a rating of 1 or more maps to the RatingFilter value one
            // below it. The song passes when that value falls within the inclusive range.
            var stop = song.Rating == 0 ? RatingFilter.NotRated : (RatingFilter)(song.Rating - 1);
            return stop >= rating.Item1 && stop <= rating.Item2;
        }

        /// <summary>
        /// A DSD song passes its DSD rate; any other song passes DsdNon, or the rates and bit widths
        /// set (each when one of them is set).
        /// </summary>
        private static bool PassesAudio(SongFromDB song, AudioPropertyFilter filter)
        {
            // For DSD songs, BitWidth is read as the DSD rate, and a rate other than 64, 128, 256
            // or 512 never passes.
            if (song.IsDsd)
                return song.BitWidth switch
                {
                    64 => filter.HasFlag(AudioPropertyFilter.Dsd64),
                    128 => filter.HasFlag(AudioPropertyFilter.Dsd128),
                    256 => filter.HasFlag(AudioPropertyFilter.Dsd256),
                    512 => filter.HasFlag(AudioPropertyFilter.Dsd512),
                    _ => false,
                };
            // A filter holding only DSD flags leaves out every non-DSD song.
            if ((filter & (AudioPropertyFilter.DsdNon | Rates | Bits)) == 0)
                return false;
            // Rates missing from this table map to no flag, so such a song fails whenever any rate
            // is set.
            AudioPropertyFilter rate = song.SampleRate switch
            {
                44100 => AudioPropertyFilter.Pcm_44k,
                88200 => AudioPropertyFilter.Pcm_88k,
                176400 => AudioPropertyFilter.Pcm_176k,
                352800 => AudioPropertyFilter.Pcm_352k,
                48000 => AudioPropertyFilter.Pcm_48k,
                96000 => AudioPropertyFilter.Pcm_96k,
                192000 => AudioPropertyFilter.Pcm_192k,
                384000 => AudioPropertyFilter.Pcm_384k,
                _ => 0,
            };
            // Each Mqa_ flag is eight places above its Pcm_ one.
            if (song.Mqa)
                rate = (AudioPropertyFilter)((int)rate << 8);
            var bits = song.BitWidth == 16 ? AudioPropertyFilter.Bit16 : song.BitWidth == 24 ? AudioPropertyFilter.Bit24 : 0;
            // Rates and widths are each checked only when some flag of that group is set. Pcm_96k
            // with Bit24 passes a 96000 Hz 24-bit song and fails the same rate at 16 bits; DsdNon
            // alone passes any non-DSD song.
            return ((filter & Rates) == 0 || (filter & rate) != 0) && ((filter & Bits) == 0 || (filter & bits) != 0);
        }
    }
}

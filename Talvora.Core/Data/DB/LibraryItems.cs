/*
 * Holds the library's records as the player's JSON describes them, plus the links Parse adds
 * between songs, albums and named groups. Songs and albums are deserialized, while artists,
 * composers, conductors and genres are NamedItem subclasses built from song fields. Navigation
 * between records follows those links, and changing a song's rating sends the new rating to the
 * player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Talvora.Core.Player;

namespace Talvora.Core.Data.DB
{
    internal sealed class SongFromDB : ISongFromDB
    {
        private byte _rating;

        [JsonProperty("id")]
        public int dbID { get; set; }
        public string Title { get; set; }
        public List<string> Artists { get; set; } = new List<string>();
        [JsonProperty("album")]
        public int AlbumId { get; set; }
        public string Composer { get; set; }
        public string Conductor { get; set; }
        public string Genre { get; set; }
        [JsonProperty("disc")]
        public int DiscIndex { get; set; }
        [JsonProperty("track")]
        public int TrackIndex { get; set; }
        public int Duration { get; set; }
        [JsonProperty("format")]
        public string ContainerFormat { get; set; }
        /// <summary>Hz.</summary>
        public int SampleRate { get; set; }
        public int BitWidth { get; set; }
        public bool Mqa { get; set; }
        public int Bitrate { get; set; }
        [JsonProperty("size")]
        public long FileSize { get; set; }
        public DateTime Added { get; set; }
        [JsonProperty("path")]
        public string ItemPath { get; set; }
        public ContentType ServiceType => ContentType.Music;

        public byte Rating
        {
            get => _rating;
            set
            {
                _rating = value;
                // Library is null during deserialization, so loading a file never sends ratings;
                // only later changes do. The request is not awaited, so the local value changes at
                // once.
                if (Library != null)
                    _ = Library.Client.RequestAsync("library.rate", new { song = dbID, rating = value });
            }
        }

        [JsonIgnore]
        internal LibraryData Library { get; set; }
        [JsonIgnore]
        internal AlbumFromDB Album { get; set; }
        [JsonIgnore]
        internal List<ArtistFromDB> ArtistItems { get; } = new List<ArtistFromDB>();
        [JsonIgnore]
        internal ComposerFromDB ComposerItem { get; set; }
        [JsonIgnore]
        internal ConductorFromDB ConductorItem { get; set; }
        [JsonIgnore]
        internal GenreFromDB GenreItem { get; set; }

        /// <summary>
        /// Artists ["A", "B"] give "A, B"; an empty list gives null.
        /// </summary>
        public string ArtistName => Artists.Count == 0 ? null : string.Join(", ", Artists);
        public string AlbumTitle => Album?.AlbumTitle;
        public object FrontCover => Album?.FrontCover;
        public string Key => LibraryData.KeyOf(Title);
        /// <summary>
        /// The format must match the exact upper-case names.
        /// </summary>
        public bool IsDsd => ContainerFormat == "DSF" || ContainerFormat == "DFF";

        /// <summary>
        /// This needs at least one artist name and returns the item of the first-listed artist.
        /// </summary>
        public IArtistFromDB GetArtist() => ArtistItems.FirstOrDefault(a => a.Name == Artists[0]);
        public IAlbumFromDB GetAlbum() => Album;
        public IGenreFromDB GetGenre() => GenreItem;
        public IComposerFromDB GetComposer() => ComposerItem;
        public IConductorFromDB GetConductor() => ConductorItem;
    }

    internal sealed class AlbumFromDB : IAlbumFromDB
    {
        [JsonProperty("id")]
        public int dbID { get; set; }
        [JsonProperty("title")]
        public string AlbumTitle { get; set; }
        [JsonProperty("artist")]
        public string AlbumArtistName { get; set; }
        [JsonProperty("year")]
        public int ReleaseYear { get; set; }
        /// <summary>The front cover, small; null when the album has none.</summary>
        public byte[] Thumbnail { get; set; }
        public bool HasBackCover { get; set; }

        [JsonIgnore]
        internal LibraryData Library { get; set; }
        [JsonIgnore]
        internal List<SongFromDB> SongList { get; } = new List<SongFromDB>();

        public object FrontCover => Thumbnail;
        public string Key => LibraryData.KeyOf(AlbumTitle);
        /// <summary>
        /// Songs stays null until LoadSongs is called.
        /// </summary>
        public IReadOnlyList<ISongFromDB> Songs { get; private set; }

        /// <summary>
        /// Songs are sorted by disc, then track: (2,1), (1,3), (1,1) become (1,1), (1,3), (2,1).
        /// </summary>
        public void LoadSongs() => Songs = SongList.OrderBy(s => s.DiscIndex).ThenBy(s => s.TrackIndex).ToList();

        /// <summary>
        /// This is null when the album artist is not the artist of any song, since artists come
        /// only from song names.
        /// </summary>
        public IArtistFromDB GetArtist() => Library.Artists.FirstOrDefault(a => a.Name == AlbumArtistName);
    }

    /// <summary>An artist, composer, conductor or genre: a name and its songs.</summary>
    internal abstract class NamedItem
    {
        public int dbID { get; set; }
        public string Name { get; set; }
        public List<SongFromDB> SongList { get; } = new List<SongFromDB>();
        public string Key => LibraryData.KeyOf(Name);
        public int CountOfSongs => SongList.Count;
        /// <summary>
        /// Counts distinct album objects among the songs, so the songs of one album count once.
        /// </summary>
        public int CountOfAlbums => SongList.Select(s => s.Album).Distinct().Count();
    }

    internal class ArtistFromDB : NamedItem, IArtistFromDB
    {
        public string ArtistName => Name;
        /// <summary>
        /// No image is kept for library artists.
        /// </summary>
        public object ArtistImage => null;
    }

    /// <summary>
    /// Composers and conductors derive from ArtistFromDB, so they also serve wherever an artist is
    /// expected.
    /// </summary>
    internal sealed class ComposerFromDB : ArtistFromDB, IComposerFromDB
    {
    }

    internal sealed class ConductorFromDB : ArtistFromDB, IConductorFromDB
    {
    }

    internal sealed class GenreFromDB : NamedItem, IGenreFromDB
    {
        public object GenreImage => null;
    }
}

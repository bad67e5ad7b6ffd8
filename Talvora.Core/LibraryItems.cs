using System.Collections.Generic;
using Talvora.Core.Contents;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Data.DB;

namespace Talvora.Core
{
    /// <summary>A song of the player's library.</summary>
    public interface ISongFromDB : IDatabaseItem, IPlayableItem, ISong, IRatableDBItem
    {
        int DiscIndex { get; }
        int TrackIndex { get; }
        /// <summary>Seconds.</summary>
        int Duration { get; }
        /// <summary>The section the fast scroller shows: the title's first letter.</summary>
        string Key { get; }
        /// <summary>0 to 5 stars, 0 for none; setting it sends it to the player, which keeps it.</summary>
        new byte Rating { get; set; }

        /// <summary>The first of the song's artists, or null.</summary>
        IArtistFromDB GetArtist();
        IAlbumFromDB GetAlbum();
        IGenreFromDB GetGenre();
        IComposerFromDB GetComposer();
        IConductorFromDB GetConductor();
    }

    public interface IAlbumFromDB : IDatabaseItem, IAlbum
    {
        /// <summary>0 when unknown.</summary>
        int ReleaseYear { get; }
        string Key { get; }
        /// <summary>The album's songs in disc and track order, once LoadSongs has run.</summary>
        IReadOnlyList<ISongFromDB> Songs { get; }

        void LoadSongs();
        /// <summary>The album artist.</summary>
        IArtistFromDB GetArtist();
    }

    public interface IArtistFromDB : IDatabaseItem
    {
        string ArtistName { get; }
        /// <summary>The artist's image (bytes), or null.</summary>
        object ArtistImage { get; }
        /// <summary>Unfiltered totals.</summary>
        int CountOfAlbums { get; }
        int CountOfSongs { get; }
        string Key { get; }
    }

    public interface IComposerFromDB : IArtistFromDB
    {
    }

    public interface IConductorFromDB : IArtistFromDB
    {
    }

    public interface IGenreFromDB : IDatabaseItem
    {
        string Name { get; }
        /// <summary>The genre's image (bytes), or null.</summary>
        object GenreImage { get; }
        int CountOfAlbums { get; }
        int CountOfSongs { get; }
        string Key { get; }
    }

    /// <summary>An album, of the library or of a service.</summary>
    public interface IAlbum
    {
        /// <summary>The cover's bytes, or its URL, or null.</summary>
        object FrontCover { get; }
        string AlbumTitle { get; }
        string AlbumArtistName { get; }
    }

    /// <summary>A song, of the library or of a service.</summary>
    public interface ISong
    {
    }
}

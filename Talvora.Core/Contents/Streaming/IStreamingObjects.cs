using System.Collections.Generic;
using System.Threading.Tasks;
using Talvora.Core.Data.Services;

namespace Talvora.Core.Contents.Streaming
{
    public interface IStreamingServiceObject
    {
        ContentType ServiceType { get; }
    }

    public interface IStreamingServiceObjectWithImage : IStreamingServiceObject
    {
        string ImageUrl { get; }
        string ImageUrlForMediumSize { get; }
        string ImageUrlForLargeSize { get; }
    }

    public interface IStreamingFavoritable : IStreamingServiceObject
    {
        bool IsFavorite { get; }

        /// <summary>IsFavorite changes at once; the task ends when the player has kept it.</summary>
        Task SetFavorite(bool favorite);

        /// <summary>False where the service keeps no favourite of it (logged out, an own playlist).</summary>
        bool IsFavoritable();
    }

    /// <summary>
    /// A list the service gives page by page. Count is -1 until the first page is loaded, then the
    /// whole list's size; the indexer and enumeration cover the loaded items only.
    /// </summary>
    public interface IStreamingObjectCollection<out T> : IReadOnlyList<T> where T : IStreamingServiceObject
    {
        ContentType ServiceType { get; }
        string Title { get; }
        int CountForLoadedItems { get; }
        bool FullyLoaded { get; }

        /// <summary>Loads the first page, or the next one.</summary>
        Task LoadNextAsync();

        IReadOnlyList<T> GetRange(int index, int count);
    }

    /// <summary>An artist's tracks.</summary>
    public interface ITracksForArtist : IStreamingObjectCollection<IStreamingTrack>
    {
        string ArtistName { get; }
    }

    /// <summary>AlbumArtistName is "Various Artists" for a compilation; FrontCover is the medium image's URL.</summary>
    public interface IStreamingAlbum : IAlbum, IStreamingServiceObjectWithImage, IStreamingFavoritable
    {
        string StreamingArtistID { get; }
        int ReleaseYear { get; }

        /// <summary>The album's tracks, first page loaded.</summary>
        Task<IStreamingObjectCollection<IStreamingTrack>> LoadSongsAsync();
        /// <summary>Every track of the album.</summary>
        Task<IReadOnlyCollection<IStreamingTrack>> LoadAllSongsAsync();
        /// <summary>The loaded tracks the service streams; message names the others, null if none.</summary>
        IReadOnlyCollection<IStreamingTrack> GetPlayableTracks(out string message);
    }

    public interface IStreamingAlbumWithRadioStation : IStreamingAlbum
    {
        /// <summary>A radio station of the album artist's music.</summary>
        Task<IStreamingObjectCollection<IStreamingTrack>> LoadRadioStationForArtistAsync();
    }

    public interface IStreamingArtist : IStreamingServiceObjectWithImage, IStreamingFavoritable
    {
        string ArtistName { get; }
        string ArtistImage { get; }
    }

    public interface IStreamingArtistWithRadioStation : IStreamingArtist
    {
        Task<IStreamingObjectCollection<IStreamingTrack>> LoadRadioStationAsync();
    }

    public interface IStreamingPlaylist : IStreamingServiceObjectWithImage, IStreamingFavoritable
    {
        string Name { get; }
        string Description { get; }
        /// <summary>A mix made by the service: it shows its description rather than a count.</summary>
        bool IsMix { get; }
        int SongCount { get; }
        /// <summary>One of the account's own playlists, which it can delete.</summary>
        bool IsEditable { get; }

        /// <summary>Reads the description again from the service.</summary>
        Task LoadDescriptionAsync();
        Task<IStreamingObjectCollection<IStreamingTrack>> LoadSongsAsync();
        Task<IReadOnlyCollection<IStreamingTrack>> LoadAllSongsAsync();
        IReadOnlyCollection<IStreamingTrack> GetPlayableTracks(out string message);
        Task DeleteAsync();
    }

    public interface IStreamingTrack : IPlayableItem, ISong, IStreamingServiceObjectWithImage, IStreamingFavoritable
    {
        /// <summary>Both bases have it; a track's is its service.</summary>
        new ContentType ServiceType { get; }
        string StreamingArtistID { get; }
        string StreamingAlbumID { get; }
        /// <summary>False for a track the service lists but does not stream to this account.</summary>
        bool AllowStreaming { get; }

        /// <summary>A radio station started from this track.</summary>
        Task<IStreamingObjectCollection<IStreamingTrack>> LoadRadioStationAsync();
        /// <summary>A radio station of this track's artist.</summary>
        Task<IStreamingObjectCollection<IStreamingTrack>> LoadRadioStationForArtistAsync();
    }

    public interface IStreamingGenre : IStreamingServiceObject
    {
        string Name { get; }
        string ImageUrl { get; }
        string GetTitle();
    }

    public interface IStreamingGenreWithAlbums : IStreamingGenre
    {
        Task<IStreamingObjectCollection<IStreamingAlbum>> LoadAlbumsAsync();
    }

    public interface IStreamingGenreWithPlaylists : IStreamingGenre
    {
        Task<IStreamingObjectCollection<IStreamingPlaylist>> LoadPlaylistsAsync();
    }

    public interface IStreamingGenreWithTracks : IStreamingGenre
    {
        Task<IStreamingObjectCollection<IStreamingTrack>> LoadTracksAsync();
    }

    public interface IStreamingGenreWithSubGenres : IStreamingGenre
    {
        Task<IStreamingObjectCollection<IStreamingGenre>> LoadSubGenresAsync();
    }

    public static class StreamingExtensions
    {
        /// <summary>True for an account's favourites list; false for null.</summary>
        public static bool IsFavoritesCollection<T>(this IStreamingObjectCollection<T> collection) where T : IStreamingServiceObject =>
            collection is IStreamingSource source && source.IsFavorites;

        /// <summary>
        /// Whether the player can play the track now: its service is logged in and streams it.
        /// The context is the app's (the core shows nothing).
        /// </summary>
        public static bool CanBePlayed(this IStreamingTrack track, object context) =>
            track.AllowStreaming && ServiceManager.it.IsLoggedIn(track.ServiceType);
    }
}

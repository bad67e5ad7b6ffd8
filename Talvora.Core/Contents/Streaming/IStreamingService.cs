using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Talvora.Core.Data.Services;

namespace Talvora.Core.Contents.Streaming
{
    /// <summary>The streaming services the connected player holds accounts for.</summary>
    public interface IStreamingServiceManager
    {
        /// <summary>The services logged in on the player, in menu order.</summary>
        IEnumerable<IStreamingService> LoggedInServices();

        /// <summary>A service logged in or out; may be raised off the UI thread.</summary>
        event Action<IStreamingService> ServiceLoginStatusChanged;
    }

    /// <summary>One streaming service, reached through the player's account for it.</summary>
    public interface IStreamingService
    {
        ContentType ServiceType { get; }
        ServiceSettings Settings { get; }
        /// <summary>The account's streaming quality, as the service names it (for example "HI_RES").</summary>
        string SelectedStreamingQuality { get; }

        /// <summary>The category titles the service offers for a view type; empty when logged out.</summary>
        IReadOnlyList<string> TitlesForViewType(EViewType viewType);

        /// <summary>The category with this title, of T; null when there is none. Nothing is loaded yet.</summary>
        IStreamingObjectCollection<T> GetCollectionForTitle<T>(EViewType viewType, string title) where T : IStreamingServiceObject;

        /// <summary>The category with this title, whatever it holds (genres or albums, genres or tracks).</summary>
        IStreamingObjectCollection<IStreamingServiceObject> GetCollectionForTitle(EViewType viewType, string title);

        /// <summary>Null when the service has no such artist.</summary>
        Task<IStreamingArtist> GetArtistWithIDAsync(string id);

        /// <summary>Null when the service has no such album.</summary>
        Task<IStreamingAlbum> GetAlbumWithIDAsync(string id);

        /// <summary>Searches one category; the collection has its first page loaded.</summary>
        Task<IStreamingObjectCollection<T>> SearchForAsync<T>(EViewType viewType, string keyword) where T : IStreamingServiceObject;

        /// <summary>Searches tracks, artists, albums and playlists at once, a first page of each.</summary>
        Task<IntegratedSearchResult> IntegratedSearch(string keyword);

        /// <summary>Kept for SearchFragment, which reads the local library's type here.</summary>
        public static class Type
        {
            public const ContentType LocalContents = ContentType.Local;
        }
    }

    public class IntegratedSearchResult
    {
        public IStreamingObjectCollection<IStreamingTrack> Tracks { get; internal set; }
        public IStreamingObjectCollection<IStreamingArtist> Artists { get; internal set; }
        public IStreamingObjectCollection<IStreamingAlbum> Albums { get; internal set; }
        public IStreamingObjectCollection<IStreamingPlaylist> Playlists { get; internal set; }
    }

    [Flags]
    public enum StreamingServiceFeatures
    {
        None = 0,
        HasAlbumArtist = 1,
        HasRadioStation = 2,
    }

    public enum ImageSize
    {
        Small,
        Medium,
        M = Medium,
        Large,
        L600 = Large,
        XL = Large,
    }
}

/*
 * Wraps the JSON the player sends for streaming catalogue items: tracks, albums, playlists,
 * artists and genres. Most properties are read from the stored JSON on every access; only the id
 * and the favourite flag are taken once, at construction. Every action goes back through the
 * owning StreamingService: favourites, deleting a playlist and fetching a description all send
 * requests. The track lists behind an item load page by page or whole, under a list name built
 * from its kind or a fixed radio name. Changes the user makes are reported to ServiceManager after
 * the player has answered.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Talvora.Core.Data.Services;

namespace Talvora.Core.Contents.Streaming
{
    /// <summary>An item of a service's catalogue, as the player describes it in JSON.</summary>
    internal abstract class StreamingObject
    {
        protected StreamingObject(StreamingService service, JObject json)
        {
            Service = service;
            Json = json;
            Id = (string)json["id"];
            // A missing favorite key counts as not favourite.
            IsFavorite = (bool?)json["favorite"] ?? false;
        }

        public StreamingService Service { get; }
        protected JObject Json { get; }
        public string Id { get; }
        public string Kind => (string)Json["kind"];
        public ContentType ServiceType => Service.ServiceType;
        public string ImageUrl => (string)Json["image"];
        public string ImageUrlForMediumSize => (string)Json["imageMedium"];
        public string ImageUrlForLargeSize => (string)Json["imageLarge"];

        public bool IsFavorite { get; private set; }

        /// <summary>
        /// Only a logged-in service allows favourites; playlists narrow this further.
        /// </summary>
        public virtual bool IsFavoritable() => Service.IsLoggedIn;

        public async Task SetFavorite(bool favorite)
        {
            // The flag is set before the request, so the item shows the new state at once. The
            // manager is told only after the player answers, and is never told if the request
            // throws.
            IsFavorite = favorite;
            await Service.RequestAsync("streaming.favorite", new JObject { ["kind"] = Kind, ["id"] = Id, ["favorite"] = favorite }).ConfigureAwait(false);
            ServiceManager.it.OnFavoriteChanged(Service, (IStreamingFavoritable)this, favorite);
        }

        /// <summary>The same item of the same service, whichever list it came from.</summary>
        public override bool Equals(object obj) =>
            obj is StreamingObject other && other.Service == Service && other.Kind == Kind && other.Id == Id;

        /// <summary>
        /// Equal items share one Service, hence one ServiceType, so equal items always get equal
        /// hash codes.
        /// </summary>
        public override int GetHashCode() => (Service.ServiceType, Kind, Id).GetHashCode();
    }

    internal sealed class StreamingTrack : StreamingObject, IStreamingTrack
    {
        public StreamingTrack(StreamingService service, JObject json) : base(service, json)
        {
        }

        public string Title => (string)Json["title"];
        public string ArtistName => (string)Json["artist"];
        public string AlbumTitle => (string)Json["album"];
        public string StreamingArtistID => (string)Json["artistId"];
        public string StreamingAlbumID => (string)Json["albumId"];
        public string ContainerFormat => (string)Json["format"];
        public int BitWidth => (int)Json["bitWidth"];
        public int Bitrate => (int)Json["bitrate"];
        public long FileSize => (long)Json["size"];
        public bool AllowStreaming => (bool)Json["streamable"];
        /// <summary>
        /// For Id 42 this gives "&lt;prefix&gt;://track/42", where the prefix comes from the
        /// service's type.
        /// </summary>
        public string ItemPath => $"{Service.ServiceType.Prefix()}://track/{Id}";
        /// <summary>
        /// Tracks show the large image; albums show the medium one.
        /// </summary>
        public object FrontCover => ImageUrlForLargeSize;

        public Task<IStreamingObjectCollection<IStreamingTrack>> LoadRadioStationAsync() =>
            Service.LoadWholeListAsync("track-radio", Id);

        public Task<IStreamingObjectCollection<IStreamingTrack>> LoadRadioStationForArtistAsync() =>
            Service.LoadWholeListAsync("artist-radio", StreamingArtistID);
    }

    /// <summary>An album or a playlist: a list of tracks that can be loaded whole and played.</summary>
    internal abstract class StreamingTrackList : StreamingObject
    {
        /// <summary>
        /// This is filled only by LoadAllSongsAsync, and GetPlayableTracks reads nothing else.
        /// </summary>
        private IStreamingObjectCollection<IStreamingTrack> _allTracks;

        protected StreamingTrackList(StreamingService service, JObject json) : base(service, json)
        {
        }

        public Task<IStreamingObjectCollection<IStreamingTrack>> LoadSongsAsync() =>
            Service.LoadListAsync<IStreamingTrack>(Kind + "-tracks", Id);

        public async Task<IReadOnlyCollection<IStreamingTrack>> LoadAllSongsAsync()
        {
            _allTracks = await Service.LoadWholeListAsync(Kind + "-tracks", Id).ConfigureAwait(false);
            return _allTracks;
        }

        public IReadOnlyCollection<IStreamingTrack> GetPlayableTracks(out string message)
        {
            // Before LoadAllSongsAsync this is empty, which gives no tracks and a null message.
            var tracks = (IEnumerable<IStreamingTrack>)_allTracks ?? Enumerable.Empty<IStreamingTrack>();
            var skipped = tracks.Where(t => !t.AllowStreaming).Select(t => t.Title).ToList();
            // With A streamable and B and C not, this returns [A] and the message "Not available
            // for streaming: B, C".
            message = skipped.Count == 0 ? null : "Not available for streaming: " + string.Join(", ", skipped);
            return tracks.Where(t => t.AllowStreaming).ToList();
        }
    }

    internal class StreamingAlbum : StreamingTrackList, IStreamingAlbum
    {
        public StreamingAlbum(StreamingService service, JObject json) : base(service, json)
        {
        }

        public string AlbumTitle => (string)Json["title"];
        public string AlbumArtistName => (string)Json["artist"];
        public string StreamingArtistID => (string)Json["artistId"];
        public int ReleaseYear => (int)Json["year"];
        public object FrontCover => ImageUrlForMediumSize;
    }

    internal sealed class RadioAlbum : StreamingAlbum, IStreamingAlbumWithRadioStation
    {
        public RadioAlbum(StreamingService service, JObject json) : base(service, json)
        {
        }

        /// <summary>
        /// The artist radio is keyed by the album's artist id, not by the album's own id.
        /// </summary>
        public Task<IStreamingObjectCollection<IStreamingTrack>> LoadRadioStationForArtistAsync() =>
            Service.LoadWholeListAsync("artist-radio", StreamingArtistID);
    }

    internal class StreamingArtist : StreamingObject, IStreamingArtist
    {
        public StreamingArtist(StreamingService service, JObject json) : base(service, json)
        {
        }

        public string ArtistName => (string)Json["name"];
        public string ArtistImage => ImageUrlForMediumSize;
        public int TrackCount => (int)Json["tracks"];
        public int SimilarCount => (int)Json["similar"];
    }

    internal sealed class RadioArtist : StreamingArtist, IStreamingArtistWithRadioStation
    {
        public RadioArtist(StreamingService service, JObject json) : base(service, json)
        {
        }

        public Task<IStreamingObjectCollection<IStreamingTrack>> LoadRadioStationAsync() =>
            Service.LoadWholeListAsync("artist-radio", Id);
    }

    internal sealed class StreamingPlaylist : StreamingTrackList, IStreamingPlaylist
    {
        public StreamingPlaylist(StreamingService service, JObject json) : base(service, json)
        {
            // The description is read once here; LoadDescriptionAsync can replace it with the
            // player's current text.
            Description = (string)json["description"];
        }

        public string Name => (string)Json["name"];
        public string Description { get; private set; }
        public bool IsMix => (bool)Json["mix"];
        public int SongCount => (int)Json["tracks"];
        public bool IsEditable => (bool)Json["own"];

        /// <summary>
        /// The user's own playlists (own is true) cannot be favourited, even when logged in.
        /// </summary>
        public override bool IsFavoritable() => base.IsFavoritable() && !IsEditable;

        public async Task LoadDescriptionAsync()
        {
            var json = await Service.RequestAsync("streaming.get", new JObject { ["kind"] = Kind, ["id"] = Id }).ConfigureAwait(false);
            Description = (string)json["description"];
        }

        public async Task DeleteAsync()
        {
            await Service.RequestAsync("streaming.playlist.delete", new JObject { ["id"] = Id }).ConfigureAwait(false);
            // The playlist is reported as removed only after the player has answered the delete.
            ServiceManager.it.OnMyPlaylistChanged(Service, this, false);
        }
    }

    internal sealed class StreamingGenre : StreamingObject, IStreamingGenreWithAlbums, IStreamingGenreWithPlaylists, IStreamingGenreWithTracks, IStreamingGenreWithSubGenres
    {
        public StreamingGenre(StreamingService service, JObject json) : base(service, json)
        {
        }

        public string Name => (string)Json["name"];
        public string GetTitle() => Name;

        /// <summary>
        /// Each of the four genre lists is paged and keyed by the genre's Id.
        /// </summary>
        public Task<IStreamingObjectCollection<IStreamingAlbum>> LoadAlbumsAsync() => Service.LoadListAsync<IStreamingAlbum>("genre-albums", Id);
        public Task<IStreamingObjectCollection<IStreamingPlaylist>> LoadPlaylistsAsync() => Service.LoadListAsync<IStreamingPlaylist>("genre-playlists", Id);
        public Task<IStreamingObjectCollection<IStreamingTrack>> LoadTracksAsync() => Service.LoadListAsync<IStreamingTrack>("genre-tracks", Id);
        public Task<IStreamingObjectCollection<IStreamingGenre>> LoadSubGenresAsync() => Service.LoadListAsync<IStreamingGenre>("subgenres", Id);
    }
}

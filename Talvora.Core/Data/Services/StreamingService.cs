/*
 * Represents one streaming service offered by the connected player. It is built from the account
 * JSON the player sends, and its requests carry the service's prefix. Category titles come from
 * the account's titles array; picking one builds a StreamingCollection of the matching element
 * type, with the saved or first ordering. CreateItem turns each item in an answer into an object
 * according to its kind. Searches build "search" collections and load their first page, and the
 * integrated search runs four of them at once, loading each to at least eleven items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Talvora.Core.Contents;
using Talvora.Core.Contents.Streaming;

namespace Talvora.Core.Data.Services
{
    /// <summary>
    /// A streaming service as the connected player offers it: its account (user, quality, the
    /// category titles per view) and the requests "streaming.*" for its catalogue.
    /// </summary>
    internal sealed class StreamingService : IStreamingService
    {
        /// <summary>
        /// The account the player sent. Null means logged out, and every account-based member reads
        /// from it.
        /// </summary>
        private JObject _account;

        /// <summary>
        /// The loaded-item count that SearchFirstAsync waits for.
        /// </summary>
        private const int IntegratedSearchCount = 11;

        public StreamingService(ContentType type)
        {
            ServiceType = type;
        }

        public ContentType ServiceType { get; }
        public ServiceSettings Settings { get; } = new ServiceSettings();
        public bool IsLoggedIn => _account != null;
        /// <summary>
        /// Null while logged out.
        /// </summary>
        public string SelectedStreamingQuality => (string)_account?["quality"];

        /// <summary>Sets the account the player holds (null: logged out); true when the login status changed.</summary>
        internal bool SetAccount(JObject account)
        {
            var wasLoggedIn = IsLoggedIn;
            _account = account;
            // Compares only the login status, so replacing one account with another gives false.
            // Only a change from null to an account, or back, gives true.
            return wasLoggedIn != IsLoggedIn;
        }

        internal Task<JToken> RequestAsync(string method, JObject parameters)
        {
            // Writes into the caller's object, overwriting any service key already there, before
            // passing the request on through ServiceManager.it.
            parameters["service"] = ServiceType.Prefix();
            return ServiceManager.it.RequestAsync(method, parameters);
        }

        /// <summary>
        /// Describes a list as the player names it: a list name and an id.
        /// </summary>
        internal static JObject List(string name, string id) => new JObject { ["list"] = name, ["id"] = id };

        /// <summary>A list with its first page loaded.</summary>
        internal async Task<IStreamingObjectCollection<T>> LoadListAsync<T>(string name, string id) where T : IStreamingServiceObject
        {
            // No title is given. Only the first page is requested here; the rest come on later
            // LoadNextAsync calls.
            var list = new StreamingCollection<T>(this, List(name, id), null);
            await list.LoadNextAsync().ConfigureAwait(false);
            return list;
        }

        /// <summary>A list of tracks with all its pages loaded (a whole album or playlist, a radio station, which is queued whole).</summary>
        internal Task<IStreamingObjectCollection<IStreamingTrack>> LoadWholeListAsync(string name, string id) =>
            new StreamingCollection<IStreamingTrack>(this, List(name, id), null).LoadAllAsync();

        internal object CreateItem(JObject json)
        {
            // Services with radio stations get radio album and artist objects. Tracks, playlists
            // and genres are the same either way.
            var radio = ServiceType.GetCapability().HasFlag(StreamingServiceFeatures.HasRadioStation);
            switch ((string)json["kind"])
            {
                case "track": return new StreamingTrack(this, json);
                case "album": return radio ? new RadioAlbum(this, json) : new StreamingAlbum(this, json);
                case "artist": return radio ? new RadioArtist(this, json) : new StreamingArtist(this, json);
                case "playlist": return new StreamingPlaylist(this, json);
                case "genre": return new StreamingGenre(this, json);
                // A missing or unknown kind throws InvalidOperationException.
                default: throw new InvalidOperationException("Unknown streaming item " + json["kind"]);
            }
        }

        /// <summary>The kind of item a view type lists, as the player names it.</summary>
        private static string Kind(EViewType viewType)
        {
            switch (viewType)
            {
                case EViewType.Song: return "track";
                case EViewType.Album: return "album";
                case EViewType.Artist: return "artist";
                case EViewType.Playlist: return "playlist";
                case EViewType.Genre: return "genre";
                // Views the player has no kind for give null.
                default: return null;
            }
        }

        private IEnumerable<JToken> Categories(EViewType viewType) =>
            (_account?["titles"] ?? new JArray()).Where(t => (string)t["view"] == Kind(viewType));

        public IReadOnlyList<string> TitlesForViewType(EViewType viewType) =>
            Categories(viewType).Select(t => (string)t["title"]).ToList();

        public IStreamingObjectCollection<T> GetCollectionForTitle<T>(EViewType viewType, string title) where T : IStreamingServiceObject =>
            GetCollectionForTitle(viewType, title) as IStreamingObjectCollection<T>;

        public IStreamingObjectCollection<IStreamingServiceObject> GetCollectionForTitle(EViewType viewType, string title)
        {
            var category = Categories(viewType).FirstOrDefault(t => (string)t["title"] == title);
            if (category == null)
                return null;
            var list = new JObject { ["list"] = "category", ["view"] = category["view"], ["title"] = title };
            // The category's orderings are parsed by name, and an unknown name makes Enum.Parse
            // throw ArgumentException.
            var orderings = (category["orderings"] as JArray)?.Select(o => Enum.Parse<Ordering>((string)o)).ToList();
            // Without an orderings array the collection uses Ordering.Default. With one, it uses
            // the order saved for the view, or the first listed ordering if none is saved. The
            // saved key is per view, so all titles of one view share it.
            var order = orderings == null ? Ordering.Default : Settings.Get(viewType.ToFieldForService(), orderings[0]);
            return Collection((string)category["kind"], list, title, orderings, order);
        }

        private IStreamingObjectCollection<IStreamingServiceObject> Collection(string kind, JObject list, string title, IReadOnlyList<Ordering> orderings = null, Ordering order = Ordering.Default)
        {
            switch (kind)
            {
                case "track": return new StreamingCollection<IStreamingTrack>(this, list, title, orderings, order);
                case "album": return new StreamingCollection<IStreamingAlbum>(this, list, title, orderings, order);
                case "artist": return new StreamingCollection<IStreamingArtist>(this, list, title, orderings, order);
                case "playlist": return new StreamingCollection<IStreamingPlaylist>(this, list, title, orderings, order);
                // Any kind not listed, including null, builds a genre collection.
                default: return new StreamingCollection<IStreamingGenre>(this, list, title, orderings, order);
            }
        }

        public async Task<IStreamingArtist> GetArtistWithIDAsync(string id) => (IStreamingArtist)await GetAsync("artist", id).ConfigureAwait(false);

        public async Task<IStreamingAlbum> GetAlbumWithIDAsync(string id) => (IStreamingAlbum)await GetAsync("album", id).ConfigureAwait(false);

        private async Task<object> GetAsync(string kind, string id)
        {
            var json = await RequestAsync("streaming.get", new JObject { ["kind"] = kind, ["id"] = id }).ConfigureAwait(false);
            // A JSON null answer means not found and gives null. Otherwise the answer's own kind
            // decides the object, and the callers' casts expect the kind they asked for.
            return json.Type == JTokenType.Null ? null : CreateItem((JObject)json);
        }

        public async Task<IStreamingObjectCollection<T>> SearchForAsync<T>(EViewType viewType, string keyword) where T : IStreamingServiceObject
        {
            var kind = Kind(viewType);
            // The keyword also serves as the collection's title.
            var list = Collection(kind, new JObject { ["list"] = "search", ["kind"] = kind, ["keyword"] = keyword }, keyword);
            await list.LoadNextAsync().ConfigureAwait(false);
            return list as IStreamingObjectCollection<T>;
        }

        public async Task<IntegratedSearchResult> IntegratedSearch(string keyword)
        {
            var tracks = SearchFirstAsync<IStreamingTrack>(EViewType.Song, keyword);
            var artists = SearchFirstAsync<IStreamingArtist>(EViewType.Artist, keyword);
            var albums = SearchFirstAsync<IStreamingAlbum>(EViewType.Album, keyword);
            var playlists = SearchFirstAsync<IStreamingPlaylist>(EViewType.Playlist, keyword);
            // The four searches run concurrently. If any of them fails, the awaited WhenAll throws
            // and no result is returned. After it, reading Result no longer blocks.
            await Task.WhenAll(tracks, artists, albums, playlists).ConfigureAwait(false);
            return new IntegratedSearchResult { Tracks = tracks.Result, Artists = artists.Result, Albums = albums.Result, Playlists = playlists.Result };
        }

        /// <summary>
        /// One category of the integrated search, with as many pages loaded as the search screen
        /// shows (ten, and an eleventh for its "show more"): it reads them by index up to Count.
        /// </summary>
        private async Task<IStreamingObjectCollection<T>> SearchFirstAsync<T>(EViewType viewType, string keyword) where T : IStreamingServiceObject
        {
            var list = await SearchForAsync<T>(viewType, keyword).ConfigureAwait(false);
            // Can overshoot by a page: with five items per page, three pages load and fifteen
            // items are held. Stops early once the list is fully loaded.
            while (!list.FullyLoaded && list.CountForLoadedItems < IntegratedSearchCount)
                await list.LoadNextAsync().ConfigureAwait(false);
            return list;
        }
    }
}

/*
 * Keeps one ordered, filtered list per library view over the songs, albums, artists, composers,
 * conductors and genres of a LibraryData. DataManager holds the whole list in the current order
 * plus a filtered copy. Changing the order re-sorts the whole list and then re-applies the last
 * filter, so the filtered copy always follows the order. Subclasses supply each item's name, its
 * songs and their own orderings, which the shared filter test and sort read. NamedManager adds
 * per-item sub-managers that read the parent's current filter, and Library builds one manager of
 * each kind from the same data and routes a filter to one view's manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Talvora.Core.Contents;
using Talvora.Core.Setting;

namespace Talvora.Core.Data.DB
{
    /// <summary>
    /// A list of the library: the whole list in its order, and the part of it that passes the
    /// filter given last. An item passes a filter when its name contains the QueryString and, for
    /// the song criteria, one of its songs passes them.
    /// </summary>
    internal abstract class DataManager<T> : IDataManager<T> where T : class, IDatabaseItem
    {
        /// <summary>
        /// Sort functions keyed by ordering. Its keys are the orderings this list offers, and
        /// OrderBy throws KeyNotFoundException for any other.
        /// </summary>
        private readonly Dictionary<Ordering, Func<IEnumerable<T>, IEnumerable<T>>> _orderings;
        /// <summary>
        /// The whole list in the current order. OrderBy replaces it with a newly sorted list.
        /// </summary>
        private List<T> _all;
        /// <summary>
        /// The filtered list. It is always rebuilt as a new list and never changed in place, so a
        /// reference taken by Count stays valid.
        /// </summary>
        private List<T> _items;
        /// <summary>
        /// The list that the last Count read. It stays null until Count is first read, and until
        /// then the indexer falls back to _items.
        /// </summary>
        private List<T> _counted;

        /// <summary>The list starts at the order chosen for its view, which BrowserFragment keeps in the app settings.</summary>
        protected DataManager(LibraryData library, IEnumerable<T> all, Dictionary<Ordering, Func<IEnumerable<T>, IEnumerable<T>>> orderings, EViewType viewType)
        {
            Library = library;
            // Copied, so later sorting never touches the caller's sequence.
            _all = all.ToList();
            _orderings = orderings;
            // _orderings must already be set, because OrderBy reads it and then filters with the
            // initial Filter. Without a saved order for the view, the first key the dictionary
            // enumerates is used.
            OrderBy(UserSetting.Setting.App.Get(viewType.ToFieldForApp(), orderings.Keys.First()));
        }

        protected LibraryData Library { get; }
        protected DataFilter Filter { get; private set; } = new DataFilter();

        public IEnumerable<Ordering> SupportedOrderings => _orderings.Keys;
        public Ordering CurrentOrder { get; private set; }
        /// <summary>
        /// A screen binds its rows by the count it read: the indexer reads the list that Count read
        /// last, so a filter applied meanwhile on another thread doesn't change it under the binding.
        /// </summary>
        public int Count => (_counted = _items).Count;
        /// <summary>
        /// Index bounds are those of the list Count last returned, not of the current filter.
        /// </summary>
        public T this[int index] => (_counted ?? _items)[index];

        protected abstract string NameOf(T item);
        protected abstract IEnumerable<SongFromDB> SongsOf(T item);

        public void OrderBy(Ordering ordering)
        {
            // Sorts the whole list rather than the filtered one, and re-filters below so both
            // share the order. LINQ ordering is stable, so items tied on the new key keep their
            // previous order: after Title then Year, songs of one year stay in title order.
            _all = _orderings[ordering](_all).ToList();
            CurrentOrder = ordering;
            FilterWith(Filter);
        }

        public void FilterWith(DataFilter filter)
        {
            // Kept so that OrderBy and the sub-managers reuse it.
            Filter = filter;
            // Builds a new list, so a screen still indexing the list from its last Count is
            // unaffected until it reads Count again.
            _items = _all.Where(item => Passes(item, filter)).ToList();
        }

        /// <summary>
        /// Applies the given filter without storing it, leaving Filter and the bound list as they
        /// are. Returns at most count items in the current order.
        /// </summary>
        public IReadOnlyList<T> SearchFromTop(DataFilter filter, int count) => _all.Where(item => Passes(item, filter)).Take(count).ToList();

        /// <summary>
        /// Offers names from the whole list and ignores the current filter. Matching ignores case
        /// but Distinct compares exactly, so "Intro" and "intro" both appear.
        /// </summary>
        public List<string> GetSuggestion(string text) =>
            _all.Select(NameOf).Where(name => name.Contains(text, StringComparison.CurrentCultureIgnoreCase)).Distinct().ToList();

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Both tests pass when their part of the filter is absent. With song criteria, one passing
        /// song is enough: an album passes if only one of its ten songs passes LibraryData.Passes.
        /// </summary>
        private bool Passes(T item, DataFilter filter) =>
            (!filter.TryGetValue(FilterTypes.QueryString, out var query) || NameOf(item).Contains((string)query, StringComparison.CurrentCultureIgnoreCase))
            && (!LibraryData.HasSongCriteria(filter) || SongsOf(item).Any(song => Library.Passes(song, filter)));

        /// <summary>
        /// Orders by the given name, ignoring case, in the current culture. It returns
        /// IOrderedEnumerable so callers can add ThenBy keys, as the song album ordering does.
        /// </summary>
        protected static IOrderedEnumerable<T> ByName(IEnumerable<T> items, Func<T, string> name) => items.OrderBy(name, StringComparer.CurrentCultureIgnoreCase);
    }

    /// <summary>
    /// Each song is tested as its own single song. SongsOf and the DateAdded ordering cast to
    /// SongFromDB, so any other song type makes them throw InvalidCastException.
    /// </summary>
    internal sealed class SongManager : DataManager<ISongFromDB>, ISongManager
    {
        /// <summary>
        /// The Album ordering groups songs by album title, then by disc, then by track. DateAdded
        /// puts the newest first.
        /// </summary>
        public SongManager(LibraryData library) : base(library, library.Songs, new Dictionary<Ordering, Func<IEnumerable<ISongFromDB>, IEnumerable<ISongFromDB>>>
        {
            [Ordering.Title] = songs => ByName(songs, s => s.Title),
            [Ordering.Artist] = songs => ByName(songs, s => s.ArtistName),
            [Ordering.Album] = songs => ByName(songs, s => s.AlbumTitle).ThenBy(s => s.DiscIndex).ThenBy(s => s.TrackIndex),
            [Ordering.Year] = songs => songs.OrderBy(s => s.GetAlbum().ReleaseYear),
            [Ordering.DateAdded] = songs => songs.OrderByDescending(s => ((SongFromDB)s).Added),
        }, EViewType.Song)
        {
        }

        protected override string NameOf(ISongFromDB item) => item.Title;
        protected override IEnumerable<SongFromDB> SongsOf(ISongFromDB item) => new[] { (SongFromDB)item };

        /// <summary>
        /// Counts the artist's songs that pass the given filter, not this list's own filter. An
        /// unknown id gives 0.
        /// </summary>
        public int GetSongCountOfArtist(int artistId, DataFilter filter) => CountPassing(Library.Artists.FirstOrDefault(a => a.dbID == artistId), filter);
        public int GetSongCountOfGenre(int genreId, DataFilter filter) => CountPassing(Library.Genres.FirstOrDefault(g => g.dbID == genreId), filter);
        /// <summary>
        /// Takes from the filtered list in its current order and materializes the paths, so later
        /// filtering doesn't change the result.
        /// </summary>
        public IEnumerable<string> GetFilePaths(int max) => this.Take(max).Select(s => s.ItemPath).ToList();

        private int CountPassing(NamedItem item, DataFilter filter) => item?.SongList.Count(s => Library.Passes(s, filter)) ?? 0;
    }

    internal sealed class AlbumManager : DataManager<IAlbumFromDB>, IAlbumManager
    {
        public AlbumManager(LibraryData library) : base(library, library.Albums, new Dictionary<Ordering, Func<IEnumerable<IAlbumFromDB>, IEnumerable<IAlbumFromDB>>>
        {
            [Ordering.Title] = albums => ByName(albums, a => a.AlbumTitle),
            [Ordering.Artist] = albums => ByName(albums, a => a.AlbumArtistName),
            [Ordering.Year] = albums => albums.OrderBy(a => a.ReleaseYear),
            [Ordering.DateAdded] = albums => albums.OrderByDescending(a => ((AlbumFromDB)a).SongList.Max(s => s.Added)),
        }, EViewType.Album)
        {
        }

        protected override string NameOf(IAlbumFromDB item) => item.AlbumTitle;
        /// <summary>
        /// The item must be an AlbumFromDB, or the cast throws.
        /// </summary>
        protected override IEnumerable<SongFromDB> SongsOf(IAlbumFromDB item) => ((AlbumFromDB)item).SongList;

        public IAlbumFromDB GetAlbumByID(int id) => Library.Albums.FirstOrDefault(a => a.dbID == id);
        public IAlbumFromDB GetAlbumBySongID(int songId) => Library.SongById(songId)?.Album;
        public IAlbumFromDB GetAlbumByFilePath(string path) => Library.SongByPath(path)?.Album;
        public int GetAlbumCountOfArtist(int artistId, DataFilter filter) => CountPassing(Library.Artists.FirstOrDefault(a => a.dbID == artistId), filter);
        public int GetAlbumCountOfGenre(int genreId, DataFilter filter) => CountPassing(Library.Genres.FirstOrDefault(g => g.dbID == genreId), filter);

        /// <summary>
        /// Kind 0 asks about the front cover, which is known by a thumbnail. Any other kind asks
        /// about the back cover. An unknown album id gives false.
        /// </summary>
        public bool HasImageForAlbumID(int albumId, int kind)
        {
            var album = Library.Albums.FirstOrDefault(a => a.dbID == albumId);
            return album != null && (kind == 0 ? album.Thumbnail != null : album.HasBackCover);
        }

        /// <summary>
        /// Gives a URL only when the cover exists, otherwise null.
        /// </summary>
        public string GetLargeSizeFrontCoverURLByAlbumID(int albumId) => HasImageForAlbumID(albumId, 0) ? CoverUrl(albumId, "front") : null;
        public string GetLargeSizeBackCoverURLByAlbumID(int albumId) => HasImageForAlbumID(albumId, 1) ? CoverUrl(albumId, "back") : null;
        /// <summary>
        /// Resolves the song's album first. An unknown song gives null.
        /// </summary>
        public string GetLargeSizeFrontCoverURLBySongID(int songId) => GetAlbumBySongID(songId) is IAlbumFromDB album ? GetLargeSizeFrontCoverURLByAlbumID(album.dbID) : null;
        /// <summary>
        /// Null when no song has the path.
        /// </summary>
        public byte[] GetImageByFilePath(string path) => Library.SongByPath(path)?.Album.Thumbnail;
        public byte[] GetImageBySongId(int songId) => Library.SongById(songId)?.Album.Thumbnail;
        /// <summary>
        /// Returns the same image as GetImageBySongId.
        /// </summary>
        public byte[] GetSmallImageBySongId(int songId) => GetImageBySongId(songId);

        /// <summary>
        /// Appends directly to the client's base address, so for album 12 the result ends in
        /// cover/12/front. The base address must end with a slash.
        /// </summary>
        private string CoverUrl(int albumId, string side) => $"{Library.Client.Http.BaseAddress}cover/{albumId}/{side}";

        /// <summary>
        /// Counts distinct albums among the passing songs: three passing songs spread over two
        /// albums give 2. A missing artist or genre gives 0.
        /// </summary>
        private int CountPassing(NamedItem item, DataFilter filter) =>
            item?.SongList.Where(s => Library.Passes(s, filter)).Select(s => s.Album).Distinct().Count() ?? 0;
    }

    /// <summary>The list of artists, composers, conductors or genres.</summary>
    internal abstract class NamedManager<T> : DataManager<T>, IDataManagerWithSubManager<T> where T : class, IDatabaseItem
    {
        /// <summary>
        /// Offers two orderings only: by name, and by song count with the largest first.
        /// </summary>
        protected NamedManager(LibraryData library, IEnumerable<T> all, EViewType viewType) : base(library, all, new Dictionary<Ordering, Func<IEnumerable<T>, IEnumerable<T>>>
        {
            [Ordering.Title] = items => ByName(items, i => Named(i).Name),
            [Ordering.NumberOfSongs] = items => items.OrderByDescending(i => Named(i).CountOfSongs),
        }, viewType)
        {
        }

        protected override string NameOf(T item) => Named(item).Name;
        protected override IEnumerable<SongFromDB> SongsOf(T item) => Named(item).SongList;

        /// <summary>
        /// Every item must be a NamedItem at run time. The cast through object lets the generic T
        /// convert, and it throws InvalidCastException for anything else.
        /// </summary>
        private static NamedItem Named(T item) => (NamedItem)(object)item;

        /// <summary>
        /// Makes a new SubManager on each call. It keeps no filter of its own and reads this
        /// manager's Filter whenever it is asked.
        /// </summary>
        public ISubManager GetSubManagerOf(T item) => new SubManager(this, item);

        /// <summary>
        /// Searches linearly by dbID and gives null when nothing matches.
        /// </summary>
        protected T ById(IEnumerable<T> items, int id) => items.FirstOrDefault(i => i.dbID == id);

        private sealed class SubManager : ISubManager
        {
            private readonly NamedManager<T> _manager;
            private readonly T _item;

            public SubManager(NamedManager<T> manager, T item)
            {
                _manager = manager;
                _item = item;
            }

            /// <summary>
            /// Returns the albums of the item's passing songs, each once, sorted by title ignoring
            /// case. Filtering the manager after this object is created changes the next result.
            /// </summary>
            public IReadOnlyList<IAlbumFromDB> GetAlbums() => _manager.SongsOf(_item)
                .Where(s => _manager.Library.Passes(s, _manager.Filter))
                .Select(s => s.Album).Distinct()
                .OrderBy(a => a.AlbumTitle, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }
    }

    internal sealed class ArtistManager : NamedManager<IArtistFromDB>, IArtistManager
    {
        public ArtistManager(LibraryData library) : base(library, library.Artists, EViewType.Artist)
        {
        }

        public IArtistFromDB GetArtistByID(int id) => ById(Library.Artists, id);
        public IArtistFromDB GetArtistBySongID(int songId) => Library.SongById(songId)?.GetArtist();
    }

    internal sealed class ComposerManager : NamedManager<IComposerFromDB>, IComposerManager
    {
        public ComposerManager(LibraryData library) : base(library, library.Composers, EViewType.Composer)
        {
        }

        public IComposerFromDB GetComposerByID(int id) => ById(Library.Composers, id);
        public IComposerFromDB GetComposerBySongID(int songId) => Library.SongById(songId)?.ComposerItem;
    }

    internal sealed class ConductorManager : NamedManager<IConductorFromDB>, IConductorManager
    {
        public ConductorManager(LibraryData library) : base(library, library.Conductors, EViewType.Conductor)
        {
        }

        public IConductorFromDB GetConductorByID(int id) => ById(Library.Conductors, id);
        public IConductorFromDB GetConductorBySongID(int songId) => Library.SongById(songId)?.ConductorItem;
    }

    internal sealed class GenreManager : NamedManager<IGenreFromDB>, IGenreManager
    {
        public GenreManager(LibraryData library) : base(library, library.Genres, EViewType.Genre)
        {
        }

        public IGenreFromDB GetGenreByID(int id) => ById(Library.Genres, id);
        public IGenreFromDB GetGenreBySongID(int songId) => Library.SongById(songId)?.GenreItem;
    }

    /// <summary>The managers of one opened database.</summary>
    internal sealed class Library : ILibrary
    {
        public Library(LibraryData data)
        {
            // Each manager reads its saved ordering in its constructor, so all six are sorted at
            // creation.
            Songs = new SongManager(data);
            Albums = new AlbumManager(data);
            Artists = new ArtistManager(data);
            Composers = new ComposerManager(data);
            Conductors = new ConductorManager(data);
            Genres = new GenreManager(data);
        }

        public SongManager Songs { get; }
        public AlbumManager Albums { get; }
        public ArtistManager Artists { get; }
        public ComposerManager Composers { get; }
        public ConductorManager Conductors { get; }
        public GenreManager Genres { get; }
        /// <summary>
        /// The filter applied last to any view. Each manager keeps its own Filter, so views not
        /// filtered since keep their earlier ones.
        /// </summary>
        public DataFilter Filter { get; private set; } = new DataFilter();

        /// <summary>
        /// Null for view types without a manager here, such as Playlist.
        /// </summary>
        public IDataManager<IDatabaseItem> this[EViewType viewType] => viewType switch
        {
            EViewType.Song => Songs,
            EViewType.Album => Albums,
            EViewType.Artist => Artists,
            EViewType.Genre => Genres,
            EViewType.Composer => Composers,
            EViewType.Conductor => Conductors,
            _ => null,
        };

        public void FilterWith(DataFilter filter, EViewType viewType)
        {
            Filter = filter;
            // With no manager for the view, the filter is still recorded but nothing is filtered.
            this[viewType]?.FilterWith(filter);
        }
    }
}

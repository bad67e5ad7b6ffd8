/*
 * Exercises the streaming-service layer against a connected test player: logging in and out,
 * paging through category collections, genres, album and playlist tracks, playback, radio
 * stations, favourites and their ordering, search, artist pages, and adding to and removing from
 * the library. Each test first connects a player and points Abstraction at it, then logs in
 * through the ServiceManager reached by Services. Login state, event subscriptions and settings
 * therefore live outside any one test, so handlers are detached and changed app settings are set
 * back before a test ends. Collections are read with LoadNextAsync until FullyLoaded, either
 * through LoadAllAsync or inline when the pages are counted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talvora.Core;
using Talvora.Core.Abstractions;
using Talvora.Core.Contents;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Data.Services;
using Talvora.Core.Player;
using Talvora.Core.Setting;
using Talvora.Core.Utility;
using Xunit;

namespace Conductor.Tests
{
    [Collection(Network.Name)]
    public class StreamingTests
    {
        /// <summary>
        /// Reads ServiceManager.it on every use; tests rely on logins, selections and events made
        /// through one read being visible through the next.
        /// </summary>
        private static ServiceManager Services => ServiceManager.it;

        /// <summary>
        /// Connects a test player, then initialises Abstraction with a provider that returns that
        /// player's Talvora and a task wrapper that passes each task through unchanged, so service
        /// calls made afterwards reach this player.
        /// </summary>
        private static async Task<TestPlayer> ConnectAsync()
        {
            var player = await TestPlayer.ConnectAsync();
            Abstraction.Init(() => player.Talvora, task => task);
            return player;
        }

        /// <summary>
        /// Defaults to Qobuz with a fixed test account. The assertion fails the test as soon as the
        /// login call returns false, so a caller only ever gets back the service indexed by the
        /// type that was logged in.
        /// </summary>
        private static async Task<IStreamingService> LoginAsync(ContentType type = ContentType.Qobuz, string user = "anna", string password = "sonata-42")
        {
            Assert.True(await Services.LoginAsync(type, user, password));
            return Services[type];
        }

        /// <summary>
        /// Loads one page per call until FullyLoaded turns true, then copies the items with ToList.
        /// A collection that is already fully loaded is copied without any request, and one that
        /// never reports FullyLoaded keeps this loop running.
        /// </summary>
        private static async Task<List<T>> LoadAllAsync<T>(IStreamingObjectCollection<T> collection) where T : IStreamingServiceObject
        {
            while (!collection.FullyLoaded)
                await collection.LoadNextAsync();
            return collection.ToList();
        }

        [Fact]
        public async Task LoggedInServicesAreThePlayersAccounts()
        {
            using var player = await ConnectAsync();
            Services.LoggedInServices();
            var changed = new List<IStreamingService>();
            Action<IStreamingService> onChanged = changed.Add;
            // From here on every login status change is appended to changed, so its length counts
            // the notifications.
            Services.ServiceLoginStatusChanged += onChanged;

            var tidal = await LoginAsync(ContentType.Tidal, "carl@example.com", "tide-3");
            // One login gives exactly one logged-in service and one notification for it.
            Assert.Equal(new[] { tidal }, Services.LoggedInServices());
            Assert.Equal(new[] { tidal }, changed);

            // Another phone of the same player finds the account the player holds.
            var other = TestPlayer.Phone(player.Device);
            Assert.True(await other.ConnectAsync(TestPlayer.Ssid));
            // From here on Abstraction hands out the second phone, so later service calls go
            // through it.
            Abstraction.Init(() => other, task => task);
            // Polls up to 50 times at 100 ms, about five seconds, for the second phone to report
            // the same account.
            for (var i = 0; i < 50 && !Services.LoggedInServices().Contains(tidal); i++)
                await Task.Delay(100);
            Assert.Contains(tidal, Services.LoggedInServices());
            // The switch adds two more notifications for the same service object, giving three in
            // all.
            Assert.Equal(new[] { tidal, tidal, tidal }, changed);

            await Services.LogoutAsync(ContentType.Tidal);
            Assert.Empty(Services.LoggedInServices());
            // Logging out empties the list and adds a fourth notification.
            Assert.Equal(4, changed.Count);
            Services.ServiceLoginStatusChanged -= onChanged;
            await other.DisconnectAsync();
        }

        [Fact]
        public async Task CategoryIsReadInPagesUntilFullyLoaded()
        {
            using var player = await ConnectAsync();
            var service = await LoginAsync();
            Assert.Equal(new[] { "New Releases", "Best Sellers", "Favorites" }, service.TitlesForViewType(EViewType.Album));

            var albums = service.GetCollectionForTitle<IStreamingAlbum>(EViewType.Album, "Best Sellers");
            // Before any page is loaded the total is reported as -1.
            Assert.Equal(-1, albums.Count);
            var pages = 0;
            while (!albums.FullyLoaded)
            {
                await albums.LoadNextAsync();
                pages++;
            }

            // Seven albums arrive in three pages, and FullyLoaded turns true only after the third.
            Assert.Equal(3, pages);
            Assert.Equal(7, albums.Count);
            // GetRange(3, 3) takes the fourth to sixth albums in the order they were loaded.
            Assert.Equal(new[] { "Late Quartets", "Winter Songs", "Blue Hours" }, albums.GetRange(3, 3).Select(a => a.AlbumTitle));
            Assert.Equal("Various Artists", albums[2].AlbumArtistName);
        }

        [Fact]
        public async Task GenreTitlesHoldGenresOrAlbums()
        {
            using var player = await ConnectAsync();
            var service = await LoginAsync();

            // The untyped overload returns a collection whose element type depends on the title;
            // one page is enough to find the genre.
            var genres = service.GetCollectionForTitle(EViewType.Genre, "Genres");
            await genres.LoadNextAsync();
            // Single fails unless exactly one loaded genre is named Jazz.
            var jazz = Assert.IsAssignableFrom<IStreamingObjectCollection<IStreamingGenre>>(genres).Single(g => g.Name == "Jazz");
            // Sub-genres and albums are reached by casting the genre to capability interfaces; a
            // genre without them would throw InvalidCastException here.
            var subGenres = await ((IStreamingGenreWithSubGenres)jazz).LoadSubGenresAsync();
            Assert.Equal(new[] { "Bebop", "Modern Jazz" }, subGenres.Select(g => g.GetTitle()));
            // A genre's albums include its sub-genres'.
            var albums = await LoadAllAsync(await ((IStreamingGenreWithAlbums)jazz).LoadAlbumsAsync());
            Assert.Equal(new[] { "Night Trumpet", "Blue Hours", "Live at the Kesselhaus" }, albums.Select(a => a.AlbumTitle));

            // The same view type can hold albums under one title, and asking for that title with a
            // mismatched element type yields null rather than a converted collection.
            Assert.IsAssignableFrom<IStreamingObjectCollection<IStreamingAlbum>>(service.GetCollectionForTitle(EViewType.Genre, "Jazz Picks"));
            Assert.Null(service.GetCollectionForTitle<IStreamingTrack>(EViewType.Genre, "Jazz Picks"));
        }

        [Fact]
        public async Task AlbumAndPlaylistTracks()
        {
            using var player = await ConnectAsync();
            var service = await LoginAsync();

            var album = await service.GetAlbumWithIDAsync("q-al1");
            var firstPage = await album.LoadSongsAsync();
            // The first page already reports the full count of four while only three items are
            // loaded.
            Assert.Equal((4, 3), (firstPage.Count, firstPage.CountForLoadedItems));
            Assert.Equal(4, (await album.LoadAllSongsAsync()).Count);
            // The unplayable track is left out of the result and named in the message instead.
            var playable = album.GetPlayableTracks(out var message);
            Assert.Equal(new[] { "Aria", "Variatio 1", "Variatio 2" }, playable.Select(t => t.Title));
            Assert.Contains("Aria da capo", message);
            // An unknown album ID gives null rather than an exception.
            Assert.Null(await service.GetAlbumWithIDAsync("q-al99"));

            var featured = service.GetCollectionForTitle<IStreamingPlaylist>(EViewType.Playlist, "Featured");
            await featured.LoadNextAsync();
            var tracks = await LoadAllAsync(await featured[0].LoadSongsAsync());
            Assert.Equal(new[] { "Aria", "Partita No. 2: Sarabande", "First Snow", "Variatio 1", "Aria da capo" }, tracks.Select(t => t.Title));
            Assert.Equal(("Clara Voss", "Goldberg Variations", "qobuz://track/q-t1"), (tracks[0].ArtistName, tracks[0].AlbumTitle, tracks[0].ItemPath));
            // The last track, the one left out as unplayable on the album, reports CanBePlayed
            // false here too.
            Assert.Equal((true, false), (tracks[0].CanBePlayed(null), tracks[4].CanBePlayed(null)));
        }

        [Fact]
        public async Task AServicesTrackPlays()
        {
            using var player = await ConnectAsync();
            var service = await LoginAsync();
            var track = (await (await service.GetAlbumWithIDAsync("q-al3")).LoadSongsAsync())[1];
            // TrySetResult keeps later song changes from throwing once the first one has completed
            // the task.
            var changed = new TaskCompletionSource<IPlayableItem>();
            // Subscribed before the track is added so the change cannot be missed.
            player.Talvora.Status.CurrentSongChanged += (s, e) => changed.TrySetResult(e.Song);

            await player.Talvora.Controller.AddAsync(track, OptionForAddPosition.PlayNow);
            // WaitAsync throws TimeoutException if no song change arrives within five seconds.
            var playing = Assert.IsAssignableFrom<IStreamingTrack>(await changed.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            // The song reported as current is the very object that was added.
            Assert.Equal(("Harbour Lights", ContentType.Qobuz, track), (playing.Title, playing.ServiceType, playing));
        }

        [Fact]
        public async Task RadioStationsWhereTheServiceHasThem()
        {
            using var player = await ConnectAsync();
            var tidal = await LoginAsync(ContentType.Tidal, "anna@example.com", "wave-7");

            var album = await tidal.GetAlbumWithIDAsync("t-al1");
            // Loads the radio station of the first track on the album's first page, then all its
            // pages.
            var station = await LoadAllAsync(await (await album.LoadSongsAsync())[0].LoadRadioStationAsync());
            Assert.Equal(new[] { "Low Tide", "Drift", "Salt", "Undertow" }, station.Select(t => t.Title));
            // Radio support is an interface the object may implement; here the album also offers
            // an artist station.
            Assert.Equal(3, (await ((IStreamingAlbumWithRadioStation)album).LoadRadioStationForArtistAsync()).Count);

            var qobuz = await LoginAsync();
            // A Qobuz artist does not implement the artist radio interface, which is how a service
            // without stations shows up.
            Assert.IsNotAssignableFrom<IStreamingArtistWithRadioStation>(await qobuz.GetArtistWithIDAsync("q-ar1"));
        }

        [Fact]
        public async Task FavoritesCollectionFollowsTheFavoritesSet()
        {
            using var player = await ConnectAsync();
            var service = await LoginAsync();
            var changes = new List<(IStreamingFavoritable, bool)>();
            // Records each item with the favourite state it was changed to.
            Action<IStreamingService, IStreamingFavoritable, bool> onChanged = (s, item, favorite) => changes.Add((item, favorite));
            Services.FavoriteItemStatusChanged += onChanged;

            var album = await service.GetAlbumWithIDAsync("q-al3");
            Assert.False(album.IsFavorite);
            await album.SetFavorite(true);
            var first = await service.GetAlbumWithIDAsync("q-al1");
            await first.SetFavorite(false);

            // Detached before asserting so only these two changes are compared.
            Services.FavoriteItemStatusChanged -= onChanged;
            Assert.Equal(new (IStreamingFavoritable, bool)[] { (album, true), (first, false) }, changes);
            var favorites = service.GetCollectionForTitle<IStreamingAlbum>(EViewType.Album, "Favorites");
            // After adding one album and removing another, the Favorites collection lists a single
            // album.
            Assert.Equal(new[] { "Night Trumpet" }, (await LoadAllAsync(favorites)).Select(a => a.AlbumTitle));
            Assert.True(favorites.IsFavoritesCollection());
            Assert.True(favorites[0].IsFavorite);
        }

        [Fact]
        public async Task FavoritesAreListedInTheOrderChosen()
        {
            using var player = await ConnectAsync();
            var service = await LoginAsync();
            await (await service.GetAlbumWithIDAsync("q-al6")).SetFavorite(true);

            var favorites = service.GetCollectionForTitle<IStreamingAlbum>(EViewType.Album, "Favorites");
            // Favorites collections implement ISortable; reordering is done through it.
            var sortable = (ISortable)favorites;
            // A fresh favourites collection opens ordered by date added.
            Assert.Equal(Ordering.DateAdded, sortable.CurrentOrder);
            Assert.Equal(new[] { "Winter Songs", "Goldberg Variations" }, (await LoadAllAsync(favorites)).Select(a => a.AlbumTitle));
            // After OrderBy the same collection is read again and the assertion expects title
            // order.
            sortable.OrderBy(Ordering.Title);
            Assert.Equal(new[] { "Goldberg Variations", "Winter Songs" }, (await LoadAllAsync(favorites)).Select(a => a.AlbumTitle));

            // The order the browser keeps for the service's view is the one its favourites open in.
            service.Settings.Set(EViewType.Album.ToFieldForService(), Ordering.Year);
            Assert.Equal(Ordering.Year, ((ISortable)service.GetCollectionForTitle<IStreamingAlbum>(EViewType.Album, "Favorites")).CurrentOrder);
            // Set back to date added so later tests open favourites in the default order.
            service.Settings.Set(EViewType.Album.ToFieldForService(), Ordering.DateAdded);
            // A collection that is not a favourites list reports Ordering.Default whatever the
            // stored setting is.
            Assert.Equal(Ordering.Default, ((ISortable)service.GetCollectionForTitle<IStreamingAlbum>(EViewType.Album, "Best Sellers")).CurrentOrder);
        }

        [Fact]
        public async Task SearchAllCategoriesAndOne()
        {
            using var player = await ConnectAsync();
            var service = await LoginAsync();

            // One call searches every category and returns tracks, artists, albums and playlists
            // separately.
            var found = await service.IntegratedSearch("trumpet");
            Assert.Equal(new[] { "Night Trumpet", "Harbour Lights", "Trumpet Talk" }, found.Tracks.Select(t => t.Title));
            Assert.Empty(found.Artists);
            Assert.Equal(new[] { "Night Trumpet" }, found.Albums.Select(a => a.AlbumTitle));
            Assert.Equal(new[] { "Late Night Jazz" }, found.Playlists.Select(p => p.Name));

            // Asked for the base object type, an artist search returns a collection of artists;
            // the lowercase query still finds the artist.
            var artists = await service.SearchForAsync<IStreamingServiceObject>(EViewType.Artist, "okafor");
            Assert.Equal("Miles Okafor", Assert.IsAssignableFrom<IStreamingObjectCollection<IStreamingArtist>>(artists).Single().ArtistName);
        }

        [Fact]
        public async Task ArtistPageHasBioLinksAndTabs()
        {
            using var player = await ConnectAsync();
            var service = await LoginAsync();

            var artist = await service.GetArtistWithIDAsync("q-ar1");
            var bio = await ArtistUtility.LoadBio(artist);
            Assert.Contains("<a href=\"album://q-al1\">Goldberg Variations</a>", bio);
            Assert.Contains("<a href=\"artist://q-ar2\">Nordlicht Quartet</a>", bio);
            // GetTasks starts three loads at once: albums, tracks and similar artists.
            var (albums, tracks, similar) = ArtistUtility.GetTasks(artist);
            Assert.Equal(new[] { "Goldberg Variations", "Partitas" }, (await albums).Select(a => a.AlbumTitle));
            Assert.Equal("Clara Voss", Assert.IsAssignableFrom<ITracksForArtist>(await tracks).ArtistName);
            Assert.Equal(2, (await similar).Count);

            var (_, _, none) = ArtistUtility.GetTasks(await service.GetArtistWithIDAsync("q-ar4"));
            // For an artist without similar artists the third task is null rather than a task with
            // an empty result.
            Assert.Null(none);
        }

        [Fact]
        public async Task MyLibraryGetsAServicesTracks()
        {
            using var player = await ConnectAsync();
            var service = await LoginAsync();
            var album = await service.GetAlbumWithIDAsync("q-al2");
            // With a player the album can be added; with no player the status is NotAvailable.
            Assert.Equal(MyLibraryStatus.CanAdd, AddToMyLibraryUtility.GetMyLibraryStatus(player.Talvora, album));
            Assert.Equal(MyLibraryStatus.NotAvailable, AddToMyLibraryUtility.GetMyLibraryStatus(null, album));

            await AddToMyLibraryUtility.AddToMyLibraryAsync(player.Talvora, album);
            // With the related songs asked for, a track brings its album.
            UserSetting.Setting.App.Set(FieldsForAppConfig.shouldAddRelatingSongsToMyLibrary, true);
            var track = (await (await service.GetAlbumWithIDAsync("q-al3")).LoadSongsAsync())[1];
            await AddToMyLibraryUtility.AddToMyLibraryAsync(player.Talvora, track);
            UserSetting.Setting.App.Set(FieldsForAppConfig.shouldAddRelatingSongsToMyLibrary, false);

            IEnumerable<string> Added() => player.Device.Songs.Where(s => s.Path.ServiceForPrefix() == ContentType.Qobuz).Select(s => s.Path.Replace("qobuz://track/", ""));
            Assert.Equal(new[] { "q-t5", "q-t6", "q-t7", "q-t8" }, Added());

            // Once in the library, the album can be removed from it.
            ISongFromDB song = null;
            // Polls up to 100 times at 50 ms, about five seconds, until the player's SongManager
            // holds the added track; SongManager may still be null at first.
            for (var i = 0; i < 100 && song == null; i++)
            {
                await Task.Delay(50);
                song = player.Talvora.SongManager?.FirstOrDefault(s => s.ItemPath == "qobuz://track/q-t8");
            }
            // Once the track is in the library, its album reports CanRemove.
            Assert.Equal(MyLibraryStatus.CanRemove, AddToMyLibraryUtility.GetMyLibraryStatus(player.Talvora, song.GetAlbum()));
            await AddToMyLibraryUtility.RemoveFromMyLibraryAsync(player.Talvora.ConnectionInfo, song.GetAlbum());
            // Removing the album takes out both of its tracks and leaves the other two.
            Assert.Equal(new[] { "q-t5", "q-t6" }, Added());
        }

        [Fact]
        public async Task LogoutAllLeavesTheServiceBrowsed()
        {
            using var player = await ConnectAsync();
            await LoginAsync();
            await LoginAsync(ContentType.Tidal, "anna@example.com", "wave-7");
            // Tidal is selected and captured so the test can see the selection being cleared.
            Services.SelectService(ContentType.Tidal);
            IStreamingService selected = Services.CurrentService;
            Action<IStreamingService> onChanged = service => selected = service;
            Services.CurrentServiceChanged += onChanged;

            await Services.LogoutAllAsync();

            Services.CurrentServiceChanged -= onChanged;
            Assert.Empty(Services.LoggedInServices());
            // Logging out of every service clears the current service, and the change event is
            // raised with null.
            Assert.Null(Services.CurrentService);
            Assert.Null(selected);
        }
    }
}

/*
 * Streaming tests drive the app in the scripted host with a player connected by the constructor.
 * Tests log in either through the settings page with LogIn or straight through ServiceManager.it,
 * after which the Service menu offers that service and its tabs. Each test gets a new TestApp,
 * disposed after it, while ServiceManager.it is reached statically, so one test checks that the
 * Service popup leaves no event handler behind on it.
 */
using System;
using System.Text.RegularExpressions;
using Talvora.Core;
using Talvora.Core.Data.Services;
using Android.App;
using AndroidHost;
using Xunit;

namespace Conductor.Tests
{
    /// <summary>The app's streaming services in the host, as a user drives them.</summary>
    [Collection(Network.Name)]
    public sealed class StreamingAppTests : IDisposable
    {
        private readonly TestApp _app = new TestApp();
        private AppHost _host => _app.Host;

        public StreamingAppTests()
        {
            // Connecting in the constructor means every test starts with a paired player and the
            // main screen open.
            _app.Connect();
        }

        public void Dispose() => _app.Dispose();

        /// <summary>
        /// Returns the screen after confirming, so callers can check whether the login was refused.
        /// </summary>
        private string LogIn(string account, string password)
        {
            _host.Run("pref Qobuz");
            _host.Run("type streaming_account " + account);
            _host.Run("type streaming_password " + password);
            return _host.Run("dialog positive");
        }

        [Fact]
        public void SettingsLogInRefusesAWrongPasswordAndLogsOut()
        {
            _host.Run("tap ic_settings");
            _host.See("pref settings_streaming", "pref Qobuz \"Qobuz\" Not logged in");

            // A wrong password is refused, and closing the message leaves the status at Not logged
            // in.
            Assert.Contains("Wrong account or password.", LogIn("anna", "wrong"));
            _host.See("dialog positive", "pref Qobuz \"Qobuz\" Not logged in");

            LogIn("anna", "sonata-42");
            // The logged-in status shows after a delay, hence the wait.
            Assert.True(_host.WaitFor("pref Qobuz \"Qobuz\" Logged in"), _host.Show());

            // Tapping a logged-in entry asks to log out, and confirming logs out.
            _host.See("pref Qobuz", "Log out of Qobuz?");
            _host.See("dialog positive", "pref Qobuz \"Qobuz\" Not logged in");
        }

        /// <summary>Logs an account in to Qobuz through the core and browses its albums.</summary>
        private void BrowseQobuz(string account = "anna", string password = "sonata-42")
        {
            // Logs in through the core instead of the settings page; Result blocks until the login
            // returns, and it must return true.
            Assert.True(ServiceManager.it.LoginAsync(ContentType.Qobuz, account, password).Result);
            _host.Run("menu Service");
            _host.Run("menu Qobuz");
            _host.See("row viewTypeTabs 1", "AlbumTile \"Winter Songs\"");
        }

        [Fact]
        public void SourcePopupFollowsLoginsAndAPickRebuildsTheTabs()
        {
            // Followers counts the handlers on ServiceLoginStatusChanged, so opening and closing
            // the popup must leave the count unchanged.
            int Followers() => HostAssert.Handlers(typeof(ServiceManager), ServiceManager.it, nameof(ServiceManager.ServiceLoginStatusChanged)).Length;
            var followers = Followers();
            var popup = _host.Run("menu Service");
            Assert.Contains("Music Library", popup);
            // Popup items are indented by two spaces; before login the streaming service is not
            // among them.
            Assert.DoesNotContain("  Qobuz", popup);
            _host.Run("back");
            Assert.Equal(followers, Followers());

            _host.Run("tap ic_settings");
            _host.Run("pref settings_streaming");
            LogIn("anna", "sonata-42");
            _host.Run("back");
            _host.Run("tap ic_browser");
            _host.See("menu Service", "  Qobuz");
            // Backing out of the popup without a pick keeps the library's tabs.
            _host.See("back", "TabView \"All composers\"");

            _host.Run("menu Service");
            _host.Run("menu Qobuz");
            _host.See("row viewTypeTabs 1", "AlbumTile \"Winter Songs\"");
            var screen = _host.Show();
            // Picking the service rebuilds the tabs: a genres tab appears, and New Releases is
            // toggled on.
            Assert.Contains("TabView \"All genres\"", screen);
            Assert.Contains("ToggleButton \"New Releases\" [on]", screen);
        }

        [Fact]
        public void ListsLoadTheNextPageAtTheEndUntilAllAreLoaded()
        {
            BrowseQobuz();
            _host.See("row viewTypeTabs 0", "textViewStreamingTitle \"Blue Hour\"");
            // The first page ends before row 3; each scroll to the end loads one more page, until
            // scrolling past row 6 loads nothing more.
            Assert.DoesNotContain("row 3", _host.Show());
            _host.See("scroll song_recycler_view end", "row 5");
            _host.See("scroll song_recycler_view end", "row 6");
            Assert.DoesNotContain("row 7", _host.Run("scroll song_recycler_view end"));
        }

        [Fact]
        public void AlbumDetailsHeartAndTheFavouritesFollow()
        {
            BrowseQobuz();
            _host.See("row my_recycler_view 1", "textViewStreamingTitle \"Blue Hour\"");
            // The heart turns the album into a favourite, shown by its image.
            _host.See("tap albumDetail_favorite", "albumDetail_favorite image=drawable/favorite_on");

            _host.Run("back");
            // The favourites tab lists the newly favoured album ahead of the older one, sorted by
            // date added.
            _host.See("row filterTabs 2", "AlbumTile \"Blue Hours\"");
            Assert.Matches("Blue Hours(.|\n)*Goldberg Variations", _host.Show());

            // The favourites sort from the toolbar's menu; the order picked is kept for the service.
            _host.See("tap toolbar", "Date added [marked]");
            // Sorting by artist swaps the two albums, and going back to date added restores the
            // first order.
            _host.Run("menu Artist");
            Assert.True(_host.WaitFor(screen => Regex.IsMatch(screen, "Goldberg Variations(.|\n)*Blue Hours")), _host.Show());
            _host.See("tap toolbar", "Artist [marked]");
            _host.Run("menu Date added");
            Assert.True(_host.WaitFor(screen => Regex.IsMatch(screen, "Blue Hours(.|\n)*Goldberg Variations")), _host.Show());
        }

        [Fact]
        public void AnOwnPlaylistIsDeletedAfterAskingAndLeavesMyPlaylists()
        {
            // Logs in with the second account, the one that owns a playlist.
            BrowseQobuz("ben", "bebop-99");
            _host.See("row viewTypeTabs 4", "ToggleButton \"My Playlists\"");
            _host.See("row filterTabs 2", "AlbumTile \"Sunday Morning\"");
            _host.See("row recycler_view 0", "textViewStreamingTitle \"Aria\"");

            _host.See("tap Edit", "Delete this playlist from your account?");
            _host.Run("dialog positive");
            // After deleting, the screen is back on My Playlists and the deleted playlist is gone.
            Assert.True(_host.WaitFor(screen => screen.Contains("toolbarTitle \"My Playlists\"") && !screen.Contains("Sunday Morning")), _host.Show());
        }

        [Fact]
        public void ArtistDetailsShowTheBiographyWithItsLinksTheTabsAndAGenreItsAlbums()
        {
            BrowseQobuz();
            _host.See("row viewTypeTabs 2", "AlbumTile \"Clara Voss\"");
            _host.See("row my_recycler_view 0", "artistDetail_shortDescription \"Clara Voss is a pianist");
            _host.See("tap artistDetail_showFullDescription", "TextView title \"Clara Voss is a pianist");
            // The biography's links: its album, then the artist she plays with.
            _host.See("link title 0", "albumDetail_title \"Goldberg Variations\"");
            _host.Run("back");
            _host.See("link title 1", "artistDetail_title \"Nordlicht Quartet\"");
            _host.Run("back");
            _host.Run("back");
            // Back from the links, the artist's other tabs list tracks and then related artists.
            _host.See("row tabLayout 1", "textViewStreamingTitle \"Variatio 1\"");
            _host.See("row tabLayout 2", "AlbumTile \"Lena Brandt\"");

            _host.Run("back");
            // Back from the artist returns to the artist tiles; WaitFor holds until no
            // artistDetail_ view remains.
            Assert.True(_host.WaitFor(screen => !screen.Contains("artistDetail_") && screen.Contains("AlbumTile \"Clara Voss\"")), _host.Show());
            _host.See("row viewTypeTabs 3", "AlbumTile \"Classical\"");
            // Picking a genre on tab 3 lists its albums under the genre's name.
            _host.See("row recycler_view 0", "AlbumTile \"Goldberg Variations\"");
            Assert.Contains("album_title \"Classical\"", _host.Show());
        }

        [Fact]
        public void TheItemSheetPlaysAddsToANewPlaylistFavoursAndGoesToTheAlbum()
        {
            BrowseQobuz();
            _host.See("row viewTypeTabs 0", "textViewStreamingTitle \"Blue Hour\"");
            _host.Run("row song_recycler_view 0 imageViewMore");
            // The sheet's Play now starts the song, shown as the current song.
            _host.See("tap buttonPlayNow", "current_song_title \"Aria\"");

            _host.Run("row song_recycler_view 2 imageViewMore");
            // Creating a playlist from the sheet makes it the first item offered the next time a
            // song is added to a playlist.
            _host.See("tap buttonCreatePlaylist", "Create a playlist");
            _host.Run("dialog positive");
            Assert.True(_host.WaitFor(screen => !screen.Contains("Create a playlist")), _host.Show());
            _host.Run("row song_recycler_view 2 imageViewMore");
            _host.See("tap buttonAddToPlaylist", "item 0: Playlist 1");
            _host.Run("dialog item 0");
            // The sheet closes once the song has been added.
            Assert.True(_host.WaitFor(screen => !screen.Contains("buttonAddToPlaylist")), _host.Show());

            _host.Run("row song_recycler_view 2 imageViewMore");
            _host.See("tap buttonFavorite", "buttonFavorite image=drawable/favorite_on");
            // After marking the song a favourite, Go to album opens the song's album.
            _host.See("tap buttonGoToAlbum", "albumDetail_title \"Blue Hours\"");
        }

        [Fact]
        public void TheItemSheetStartsTrackAndArtistRadioAndSavesInAndRemovesFromMyLibrary()
        {
            // Logs in to the second streaming service directly through the core.
            Assert.True(ServiceManager.it.LoginAsync(ContentType.Tidal, "anna@example.com", "wave-7").Result);
            _host.Run("menu Service");
            _host.Run("menu TIDAL");
            _host.See("row viewTypeTabs 0", "textViewStreamingTitle \"Low Tide\"");
            _host.Run("row song_recycler_view 1 imageViewMore");
            // The track radio's queue choice item 2 replaces the queue, and the artist radio's
            // item 1 appends to it.
            _host.See("tap layoutForTrackRadioStation", "item 2: Replace the queue");
            _host.Run("dialog item 2");
            _host.Run("row song_recycler_view 0 imageViewMore");
            _host.See("tap layoutForArtistRadioStation", "item 1: Add to the end of the queue");
            _host.Run("dialog item 1");
            // Each station is queued whole: four tracks, then three.
            _host.See("tap ic_queue", ", 0/7\"");
            Assert.Contains("textViewQueueTitle \"Drift\"", _host.Show());

            _host.Run("tap ic_browser");
            _host.Run("row song_recycler_view 1 imageViewMore");
            // The app asks once whether to save whole albums; the choice is an app setting.
            if (_host.Run("tap layoutForMyLibraryButton").Contains("[negative: One by one]"))
            {
                _host.Run("dialog negative");
            }
            // Once saved, the confirmation is closed and the library is switched to.
            Assert.True(_host.WaitFor("The item was saved in your library."), _host.Show());
            _host.Run("dialog positive");
            _host.Run("menu Service");
            _host.Run("menu Music Library");
            _host.See("row viewTypeTabs 0", "textViewSongTitle \"Low Tide\"");
            // The saved song shows up in the library at row 7; removing it from there takes it out
            // of the list.
            _host.Run("row recycler_view 7 imageViewMore");
            _host.See("tap layoutForMyLibraryButton", "The item was removed from your library.");
            _host.Run("dialog positive");
            Assert.True(_host.WaitFor(screen => !screen.Contains("\"Low Tide\"")), _host.Show());
        }

        [Fact]
        public void ACustomRadioStationAddedFromTheBrowsersMenuIsInTheInternetRadioListAndPlays()
        {
            Assert.True(ServiceManager.it.LoginAsync(ContentType.InternetRadio, "anna", "radio-1").Result);
            // Tab 1 is picked before the service, so the radio opens on My Stations.
            _host.Run("row viewTypeTabs 1");
            _host.Run("menu Service");
            _host.See("menu Internet Radio", "ToggleButton \"My Stations\" [on]");
            _host.Run("menu Add an internet radio");
            _host.Run("type radio_name Fjord FM");
            _host.Run("type radio_url ftp://radio.example/fjord");
            // A non-http address is refused, and closing the message leaves no wait dialog behind.
            _host.See("tap radio_add", "not an http address");
            Assert.DoesNotContain("Please wait", _host.Run("dialog positive"));
            _host.Run("type radio_url http://radio.example/fjord");
            // Once the address starts with http, the station is added to the list.
            _host.See("tap radio_add", "textViewStreamingTitle \"Fjord FM\"");

            // The station's sheet asks the player for its artist and album, which it has none of.
            _host.See("row song_recycler_view 0 imageViewMore", "textViewTitle \"Fjord FM\"");
            _host.See("tap buttonPlayNow", "current_song_title \"Fjord FM\"");
            _host.Run("menu Add an internet radio");
            _host.Run("type radio_name Harbour Jazz");
            _host.Run("type radio_url https://radio.example/harbour");
            // An https address is accepted too.
            _host.See("tap radio_add", "textViewStreamingTitle \"Harbour Jazz\"");
            _host.Run("row song_recycler_view 1 imageViewMore");
            _host.Run("tap buttonAddEndPlayback");
            // Add to end puts the second station in the queue.
            _host.See("tap ic_queue", "textViewQueueTitle \"Harbour Jazz\"");
            // The player is still connected after the radio stations were played and queued.
            Assert.True(TalvoraHelper.CurrentTalvora.IsConnected(), _host.Show());
        }

        [Fact]
        public void TheBrowsingScreenShowsAnArtistOrAnAlbumByItsLink()
        {
            Assert.True(ServiceManager.it.LoginAsync(ContentType.Qobuz, "anna", "sonata-42").Result);
            // The main activity is kept so that closing the browsing screen can be checked to
            // return to the same instance.
            var main = MainActivity.Instance;
            // The start command opens BrowsingActivity with an artist link and the service's
            // numeric ContentType value.
            _host.See($"start BrowsingActivity Id=artist://q-ar2 Service={(int)ContentType.Qobuz}", "artistDetail_title \"Nordlicht Quartet\"");
            Assert.True(_host.WaitFor("TextView title \"Nordlicht Quartet\""), _host.Show());
            _host.See("row my_recycler_view 0", "albumDetail_title \"Late Quartets\"");
            _host.See("back", "artistDetail_title \"Nordlicht Quartet\"");
            // Close returns to MainActivity without creating a new one.
            _host.See("tap close", "== MainActivity");
            Assert.Same(main, MainActivity.Instance);
            // A Name extra gives the screen a title different from the album's own.
            _host.See($"start BrowsingActivity Id=album://q-al3 Service={(int)ContentType.Qobuz} Name=Trumpets", "albumDetail_title \"Night Trumpet\"");
            Assert.Contains("TextView title \"Trumpets\"", _host.Show());
        }

        [Fact]
        public void SearchShowsFourSectionsMoreOfOneAndTheSourcePicked()
        {
            BrowseQobuz();
            _host.Run("tap ic_search");
            _host.Run("type search_view a");
            // Searching "a" fills four sections, and view1 to view4 switch between songs, artists,
            // albums and playlists as the following checks show.
            _host.See("key search", "AlbumTile \"Goldberg Variations\"");
            _host.See("tap view2", "AlbumTile \"Nordlicht Quartet\"");
            _host.See("tap view4", "AlbumTile \"Late Night Jazz\"");
            _host.See("tap view1", "textViewFooter \"Show more songs\"");
            // The song section's footer opens the full song results under a title naming the
            // query.
            _host.See("tap textViewFooter", "album_title \"Results for a\"");

            _host.Run("back");
            // search_service changes the search source, and picking the music library shows
            // library songs.
            _host.See("tap search_service", "  Music Library");
            _host.See("menu Music Library", "textViewSongTitle \"After Hours\"");
        }

        [Fact]
        public void AnAlbumsSheetWhoseSongsFailToLoadKeepsItsPlaylistButtonsOff()
        {
            BrowseQobuz();
            _host.Run("tap ic_search");
            _host.Run("type search_view a");
            _host.See("key search", "AlbumTile \"Late Quartets\"");
            // Logged out meanwhile, the player refuses the album's songs.
            ServiceManager.it.LogoutAsync(ContentType.Qobuz).Wait();
            // Waits for the loading indicator to clear before the album's sheet is opened.
            Assert.True(_host.WaitFor(screen => !screen.Contains("Please wait")), _host.Show());
            // A long press on the album opens its sheet, where Create a playlist stays disabled
            // because the songs did not load.
            _host.See("longrow recycler_streaming_albums 1", "buttonCreatePlaylist \"Create a playlist\" [disabled]");
            // No crash line appears within two seconds.
            Assert.False(_host.WaitFor("crash:", 2000), _host.Show());
        }
    }
}

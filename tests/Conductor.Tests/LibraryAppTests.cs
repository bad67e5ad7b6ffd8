/*
 * Tests library browsing in the app, connected to a player by the constructor before every fact.
 * The areas covered are the browser's tabs and their counts, album layouts, the pages reached from
 * artists, genres, composers and conductors, folders, the item sheet's actions, filters, sorting
 * and search. Most checks read the screen text that the host returns. Queue and playlist results
 * are read directly from Controller, the current player's controller. Tab and RowOf find things on
 * screen. Filter drives the filter screen. The tests that call Restart check what the app keeps
 * across a start: the sort order, the search category and the recent keywords.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using AndroidHost;
using Talvora.Core;
using Talvora.Core.Setting;
using TalvoraDevice;
using Xunit;

namespace Conductor.Tests
{
    /// <summary>Browsing the player's library in the app, and the item sheet for its items, as a user drives them.</summary>
    [Collection(Network.Name)]
    public sealed class LibraryAppTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each fact, so each test has a TestApp of its own.
        /// </summary>
        private readonly TestApp _app = new TestApp();
        private AppHost _host => _app.Host;

        /// <summary>A player and the app connected to it, showing the library's albums.</summary>
        public LibraryAppTests()
        {
            // xUnit runs this constructor before every fact, so each test starts with a newly
            // connected app.
            _app.Connect();
        }

        public void Dispose() => _app.Dispose();

        /// <summary>Selects tab N of the browser and waits for its list.</summary>
        private string Tab(int index, string shows)
        {
            // The index counts from 0 in the order of the tab titles checked below: tracks at 0
            // through folders at 6. The method returns the screen only after the expected text has
            // appeared; otherwise the assertion fails and shows the whole screen.
            _host.Run("row viewTypeTabs " + index);
            Assert.True(_host.WaitFor(shows), _host.Show());
            return _host.Show();
        }

        /// <summary>The row of the list on screen that shows the text.</summary>
        private int RowOf(string text)
        {
            // Reads the screen line by line, and a trimmed line "row N" sets the current row. The
            // first later line holding the text in quotes returns that N. For example, the lines
            // "row 2" and then textViewSongTitle "Aurora" give 2 for "Aurora". The quotes make
            // "Blue Hour" miss "Blue Hours". The result is -1 when the text never appears, or when
            // it appears before any row line.
            var row = -1;
            foreach (var line in _host.Show().Split('\n'))
            {
                var trimmed = line.Trim();
                if (trimmed.StartsWith("row "))
                    row = int.Parse(trimmed.Substring(4));
                else if (line.Contains($"\"{text}\""))
                    return row;
            }
            return -1;
        }

        /// <summary>
        /// CurrentTalvora is read anew on each use, so this always follows the player the app is
        /// connected to at that moment.
        /// </summary>
        private static Talvora.Core.Player.IPlayerController Controller => TalvoraHelper.CurrentTalvora.Controller;

        [Fact]
        public void TabsShowEachListWithItsTitleAndCount()
        {
            var screen = _host.Show();
            // All seven tab titles are already on the screen right after connecting.
            foreach (var title in new[] { "All tracks", "All albums", "All artists", "All genres", "All composers", "All conductors", "Folders" })
                Assert.Contains($"TabView \"{title}\"", screen);

            // Each tab shows its count in the toolbar. The folders tab is titled "/" and shows the
            // top folder, "Music".
            Tab(0, "toolbarTitle \"25 tracks\"");
            Tab(1, "toolbarTitle \"9 albums\"");
            Tab(2, "toolbarTitle \"8 artists\"");
            Tab(3, "toolbarTitle \"4 genres\"");
            Tab(4, "toolbarTitle \"7 composers\"");
            Tab(5, "toolbarTitle \"2 conductors\"");
            Assert.Contains("textViewTitle \"Music\"", Tab(6, "toolbarTitle \"/\""));
        }

        [Fact]
        public void AlbumLayoutPopupSwitchesBetweenItsThreeLayouts()
        {
            Tab(1, "album_recycler_view");
            // Every layout change goes through the Layout popup. List shows song titles, Large
            // grid shows AlbumTile views, and Medium grid shows AlbumCover views without
            // AlbumTile.
            _host.Run("menu Layout");
            _host.See("menu List", "textViewSongTitle \"Blue Hours\"");
            _host.Run("menu Layout");
            _host.See("menu Large grid", "AlbumTile \"Blue Hours\"");
            _host.Run("menu Layout");
            _host.Run("menu Medium grid");
            Assert.True(_host.WaitFor(screen => screen.Contains("AlbumCover") && !screen.Contains("AlbumTile")), _host.Show());
        }

        [Fact]
        public void ArtistsComposersConductorsAndGenresOpenTheirAlbumsOnATitledPage()
        {
            // Each tuple holds the tab index, the list's id as it appears on screen, and the id of
            // the view that holds a row's name.
            foreach (var (tab, list, name) in new[] { (2, "artist_recyclr_view", "ArtistName"), (3, "genre_recycler_view", "textViewGenre"), (4, "composer_recycler_view", "ArtistName"), (5, "conductor_recycler_view", "ArtistName") })
            {
                // Splitting on quotes gives the name shown in the first row at index 1. Opening
                // row 0 must then show a page titled with that name and offering the view switch.
                var first = Tab(tab, list).Split('\n').First(l => l.Contains(name + " \"")).Split('"')[1];
                _host.See($"row {list} 0", $"album_title \"{first}\"");
                Assert.Contains("viewpager_change_view_type", _host.Show());
                _host.Run("back");
            }

            Tab(2, "artist_recyclr_view");
            _host.Run("row artist_recyclr_view 0");
            // On the first artist's page the view switch turns to songs, with a search box and a
            // header for the album. Typing "allegr" keeps "II. Allegretto" and drops "Andante",
            // and the match is found despite the capital A.
            _host.See("tap viewpager_change_view_type", "textViewSongTitle \"Symphony No. 5: I. Allegro con brio\"");
            var rows = _host.Show();
            Assert.Contains("AutoCompleteTextView search_view", rows);
            Assert.Contains("textViewHeader \"Symphonies 5 & 7\"", rows);
            Assert.Contains("textViewSongTitle \"Symphony No. 5: I. Allegro con brio\"", rows);
            _host.Run("type search_view allegr");
            Assert.True(_host.WaitFor(s => s.Contains("II. Allegretto") && !s.Contains("Andante")), _host.Show());
            rows = _host.Show();
            Assert.Contains("textViewSongTitle \"Symphony No. 7: II. Allegretto\"", rows);
            Assert.DoesNotContain("Andante", rows);
        }

        [Fact]
        public void AnAlbumOpensItsDetailsAndPlaysAll()
        {
            Tab(1, "album_recycler_view");
            // Row 0 of the albums is "Blue Hours": its detail page shows the year, the artist and
            // its songs.
            _host.See("row album_recycler_view 0", "textViewSongTitle \"Harbour Lights\"");
            var screen = _host.Show();
            Assert.Contains("albumDetail_title \"Blue Hours\"", screen);
            Assert.Contains("albumDetail_subTitle \"2021\"", screen);
            Assert.Contains("albumDetail_artist \"Mara Lindqvist\"", screen);
            Assert.Contains("textViewSongTitle \"Harbour Lights\"", screen);

            _host.Run("tap albumDetail_playButton");
            // The play button queues the album's three tracks in the album's order.
            Assert.True(_host.WaitFor(_ => Controller.Queue.Count == 3));
            Assert.Equal(new[] { "Blue Hour", "Harbour Lights", "Quiet Rain" }, Enumerable.Range(0, 3).Select(i => Controller.Queue[i].Title));
        }

        [Fact]
        public void ASongTapQueuesItAtTheEndAndACoverTapAfterTheCurrentSong()
        {
            Tab(0, "recycler_view");
            // "After Hours" is played first from its sheet. Tapping Aurora's row then adds it at
            // the end, making two entries. Tapping Blue Hour's cover puts it right after the
            // current song, which gives After Hours, Blue Hour, Aurora.
            _host.Run($"row recycler_view {RowOf("After Hours")} imageViewMore");
            _host.See("tap buttonPlayNow", "current_song_title \"After Hours\"");

            _host.Run($"row recycler_view {RowOf("Aurora")}");
            Assert.True(_host.WaitFor(_ => Controller.Queue.Count == 2));
            _host.Run($"row recycler_view {RowOf("Blue Hour")} imageViewCover");
            Assert.True(_host.WaitFor(_ => Controller.Queue.Count == 3));
            Assert.Equal(new[] { "After Hours", "Blue Hour", "Aurora" }, Enumerable.Range(0, 3).Select(i => Controller.Queue[i].Title));
        }

        [Fact]
        public void FoldersEnterGoUpAndBackQueueASongAndOpenTheSheet()
        {
            Tab(6, "textViewTitle \"Music\"");
            // The row number comes from the position of the name among the textViewTitle lines.
            // Each step must show the folder's name in the toolbar.
            foreach (var name in new[] { "Music", "Jazz", "Mara Lindqvist", "Blue Hours" })
            {
                var row = _host.Show().Split('\n').Where(l => l.Contains("textViewTitle")).ToList().FindIndex(l => l.Contains($"\"{name}\""));
                _host.See("row folder_recycler_view " + row, $"toolbarTitle \"{name}\"");
            }
            Assert.Contains("textViewTitle \"1-02 Harbour Lights.flac\"", _host.Show());

            // Row 1 is the Harbour Lights file checked just above. Tapping a file queues only that
            // song.
            _host.Run("row folder_recycler_view 1");
            Assert.True(_host.WaitFor(_ => Controller.Queue.Count == 1 && Controller.Queue[0].Title == "Harbour Lights"));

            var sheet = _host.Run("tap more_button");
            // The sheet for the open folder shows its path in quotes and a count of 3 files.
            // Adding them to the end brings the queue from 1 to 4 once the dialog has closed.
            Assert.Contains("textViewTitle \"\"/Music/Jazz/Mara Lindqvist/Blue Hours\"\"", sheet);
            Assert.Contains("textViewDetail \"3 files\"", sheet);
            _host.Run("tap buttonAddEndPlayback");
            Assert.True(_host.WaitFor(screen => !screen.Contains("-- dialog") && Controller.Queue.Count == 4), _host.Show());

            // Back returns to the parent folder, and folderUp climbs one more level.
            _host.See("back", "toolbarTitle \"Mara Lindqvist\"");
            _host.See("tap folderUp", "toolbarTitle \"Jazz\"");
        }

        [Fact]
        public void TheItemSheetPlaysQueuesRatesMakesPlaylistsAndGoesToTheItem()
        {
            Tab(0, "recycler_view");
            _host.Run($"row recycler_view {RowOf("After Hours")} imageViewMore");
            // The rating set on the sheet stays: reopening the sheet after going back still shows
            // rating=3.
            _host.See("rate ratingBar 3", "rating=3");
            _host.Run("back");
            _host.See($"row recycler_view {RowOf("After Hours")} imageViewMore", "rating=3");

            // The first new playlist is offered the name "Playlist 1", and the second is offered
            // "Playlist 2". Typing the name that is already taken shows an error, so confirming
            // makes no second playlist.
            _host.See("tap buttonCreatePlaylist", "EditText \"Playlist 1\"");
            _host.Run("dialog positive");
            Assert.True(_host.WaitFor(_ => !_host.Show().Contains("-- dialog")));
            _host.Run($"row recycler_view {RowOf("Aurora")} imageViewMore");
            _host.See("tap buttonCreatePlaylist", "EditText \"Playlist 2\"");
            _host.See("type EditText Playlist 1", "error=\"");
            _host.Run("dialog positive");
            // The names are loaded and waited for before PlaylistNames is read.
            Controller.LoadPlaylistNamesAsync().Wait();
            Assert.Equal(new[] { "Playlist 1" }, Controller.PlaylistNames);

            _host.Run($"row recycler_view {RowOf("Aurora")} imageViewMore");
            _host.Run("tap buttonAddToPlaylist");
            _host.Run("dialog item 0");
            Assert.True(_host.WaitFor(screen => !screen.Contains("-- dialog")), _host.Show());
            // Aurora is added to "Playlist 1", item 0 of the dialog. Loading that playlist into
            // the queue gives After Hours and then Aurora.
            Controller.ReplaceQueueWithPlaylistAsync("Playlist 1").Wait();
            Assert.True(_host.WaitFor(_ => Controller.Queue.Count == 2 && Controller.Queue[1].Title == "Aurora"));
            _host.Run($"row recycler_view {RowOf("Blue Hour")} imageViewMore");
            // Replacing the queue with Blue Hour, adding After Hours next and Aurora at the end
            // gives Blue Hour, After Hours, Aurora.
            _host.See("tap buttonReplaceQueue", "current_song_title \"Blue Hour\"");
            _host.Run($"row recycler_view {RowOf("After Hours")} imageViewMore");
            _host.Run("tap buttonAddNextQueue");
            _host.Run($"row recycler_view {RowOf("Aurora")} imageViewMore");
            _host.Run("tap buttonAddEndPlayback");
            Assert.True(_host.WaitFor(_ => Controller.Queue.Count == 3));
            Assert.Equal(new[] { "Blue Hour", "After Hours", "Aurora" }, Enumerable.Range(0, 3).Select(i => Controller.Queue[i].Title));

            // Each pair names a Go to button on the sheet of the Symphony No. 5 track and the text
            // its page must show. RowOf is called on every pass because back redraws the list.
            foreach (var (button, shows) in new[] { ("Artist", "album_title \"Aurora Philharmonic\""), ("Album", "albumDetail_title \"Symphonies 5 & 7\""), ("Genre", "album_title \"Classical\""),
                ("Composer", "album_title \"Ludwig van Beethoven\""), ("Conductor", "album_title \"Elena Varga\""), ("Folder", "toolbarTitle \"Symphonies 5 & 7\"") })
            {
                _host.Run($"row recycler_view {RowOf("Symphony No. 5: I. Allegro con brio")} imageViewMore");
                _host.Run("tap buttonGoTo" + button);
                Assert.True(_host.WaitFor(shows), _host.Show());
                _host.Run("back");
            }
        }

        [Fact]
        public void EachKindOfItemHasItsSheet()
        {
            Tab(1, "album_recycler_view");
            _host.Run("row album_recycler_view 0");
            // The "more" button on the album page opens the album's sheet. Play random queues its
            // three tracks.
            _host.See("tap more", "buttonGoToArtist");
            _host.Run("tap buttonPlayRandom");
            Assert.True(_host.WaitFor(_ => Controller.Queue.Count == 3));
            _host.Run("back");

            // The genre's sheet opens on a long press, and the other kinds' sheets open from their
            // More button. Each sheet offers "Play now".
            foreach (var (tab, list, command) in new[] { (2, "artist_recyclr_view", "row artist_recyclr_view 0 More"), (3, "genre_recycler_view", "longrow genre_recycler_view 0"), (4, "composer_recycler_view", "row composer_recycler_view 0 More"), (5, "conductor_recycler_view", "row conductor_recycler_view 0 More") })
            {
                Tab(tab, list);
                _host.See(command, "buttonPlayNow \"Play now\"");
                _host.Run("back");
            }

            Tab(0, "recycler_view");
            // The more_button on the tracks tab opens a sheet for the whole list, and replacing
            // the queue from it queues all 25 tracks.
            var sheet = _host.Run("tap more_button");
            Assert.Contains("buttonReplaceQueue", sheet);
            _host.Run("tap buttonReplaceQueue");
            Assert.True(_host.WaitFor(_ => Controller.Queue.Count == 25));
        }

        [Fact]
        public void FiltersNarrowTheListsAndBackWithChangesAsksFirst()
        {
            Tab(0, "toolbarTitle \"25 tracks\"");
            // Aurora is rated 5 before the filter tabs are used. Tab 1 narrows the list to 10
            // tracks, and tab 0 brings back all 25.
            _host.Run($"row recycler_view {RowOf("Aurora")} imageViewMore");
            _host.Run("rate ratingBar 5");
            _host.Run("back");
            _host.See("row filterTabs 1", "toolbarTitle \"10 tracks\"");
            _host.See("row filterTabs 0", "toolbarTitle \"25 tracks\"");

            _host.See("menu Filter", "== FilterActivity");
            // The first tap of selectAll turns every option on, with 384 kHz shown as on. Tapping
            // it again and then dsd64 changes the filter, so back asks whether to discard, and
            // "negative" stays on the filter screen. Applying then leaves 3 tracks and the
            // activated filter icon.
            _host.See("tap selectAll", "sampling384kHz \"384 kHz\" [on]");
            _host.Run("tap selectAll");
            _host.Run("tap dsd64");
            _host.See("back", "Discard the changes to this filter?");
            _host.See("dialog negative", "== FilterActivity");
            _host.See("tap apply", "toolbarTitle \"3 tracks\"");
            Assert.Contains("Filter image=drawable/ic_filter_activated", _host.Show());

            Filter("4 tracks", "tap dsd64", "row recentlyAdded 3", "tap bit24");
            Filter("1 track", "row recentlyAdded 3", "tap bit24", "range ratingSlider 4 4");
            Assert.Contains("textViewSongTitle \"Aurora\"", _host.Show());
            // With the full rating range of 0 to 5 the list is back to all 25 tracks, and the
            // filter icon is no longer the activated one.
            Filter("25 tracks", "range ratingSlider 0 5");
            Assert.DoesNotContain("ic_filter_activated", _host.Show());
        }

        /// <summary>Opens the filter screen, runs the commands there, applies and waits for the toolbar's count.</summary>
        private void Filter(string count, params string[] commands)
        {
            // The commands run only after the filter screen is up. The count must match the
            // toolbar text exactly, including "1 track" in the singular.
            _host.See("menu Filter", "== FilterActivity");
            foreach (var command in commands)
                _host.Run(command);
            _host.See("tap apply", $"toolbarTitle \"{count}\"");
        }

        [Fact]
        public void TheSortMenuMarksTheCurrentOrderAndKeepsTheChosenOne()
        {
            Tab(1, "album_recycler_view");
            _host.Run("menu Layout");
            _host.Run("menu List");
            // Tapping the toolbar opens the sort menu with Title marked. Choosing Year puts "Cello
            // Suites" before "Blue Hours".
            _host.See("tap toolbar", "  Title [marked]");
            _host.Run("menu Year");
            Assert.True(_host.WaitFor(screen => screen.IndexOf("\"Cello Suites\"") < screen.IndexOf("\"Blue Hours\"")), _host.Show());

            _app.Restart();
            // IndexOf gives -1 for missing text, so the Contains check first makes sure the albums
            // have been drawn. After the restart the Year order is kept and Year is marked, and
            // Title then puts "Blue Hours" first again.
            Assert.True(_host.WaitFor(screen => screen.Contains("\"Blue Hours\"") && screen.IndexOf("\"Cello Suites\"") < screen.IndexOf("\"Blue Hours\"")), _host.Show());
            _host.See("tap toolbar", "  Year [marked]");
            _host.Run("menu Title");
            Assert.True(_host.WaitFor(screen => screen.IndexOf("\"Blue Hours\"") < screen.IndexOf("\"Cello Suites\"")), _host.Show());
        }

        [Fact]
        public void TheSearchTabSelectsTheBrowsersListAndShowsItsRecentKeywordsAfterARestart()
        {
            Tab(3, "toolbarTitle \"4 genres\"");
            // Search opened from the Genres tab selects the Genres category. That category and the
            // keyword "jazz" are both still there after a restart.
            _host.See("tap ic_search", "view4 \"Genres\" [on]");
            _host.Run("type search_view jazz");
            _host.Run("key search");

            _app.Restart();
            _app.WaitForLibrary();
            var screen = _host.Run("tap ic_search");
            Assert.Contains("view4 \"Genres\" [on]", screen);
            Assert.Contains("textViewKeyword \"jazz\"", screen);
        }

        [Fact]
        public void SearchShowsResultsSuggestionsAndRecentKeywordsPerCategory()
        {
            // view1 is tapped only when Songs is not already selected. Removing all keywords
            // clears those left by earlier searches.
            if (!_host.Run("tap ic_search").Contains("view1 \"Songs\" [on]"))
                _host.Run("tap view1");
            _host.Run("tap remove_all_keywords");
            _host.See("type search_view pia", "suggestions: Piano Concerto No. 20: I. Allegro");
            // The short result list ends at row 9, and its footer is row 10. The footer opens the
            // full "Results for e" page, which includes "Tromsø Blues".
            _host.See("type search_view e", "Button textViewFooter \"Show more songs\"");
            Assert.Contains("row 9\n", _host.Show());
            _host.See("row recycler_view 10 textViewFooter", "album_title \"Results for e\"");
            Assert.Contains("\"Tromsø Blues\"", _host.Show());
            _host.Run("back");

            // Searches confirmed with the search key become recent keywords for the Songs
            // category. View2's category shows none of them, so keywords are kept per category.
            foreach (var keyword in new[] { "piano", "suite" })
            {
                _host.Run("type search_view " + keyword);
                _host.Run("key search");
            }
            Assert.True(_host.WaitFor("textViewSongTitle \"Suite No. 1: Prelude\""), _host.Show());
            var keywords = _host.Run("tap searchview_clearkeyword");
            Assert.Contains("textViewKeyword \"piano\"", keywords);
            Assert.Contains("textViewKeyword \"suite\"", keywords);
            Assert.DoesNotContain("textViewKeyword", _host.Run("tap view2"));
            _host.Run("tap view1");
            // The row comes from the position of "piano" among the keyword lines. Removing that
            // row leaves "suite", and removing all leaves no keyword.
            var row = _host.Show().Split('\n').Where(l => l.Contains("textViewKeyword")).ToList().FindIndex(l => l.Contains("\"piano\""));
            keywords = _host.Run($"row keyword_recycler_view {row} imageViewRemove");
            Assert.DoesNotContain("\"piano\"", keywords);
            Assert.Contains("textViewKeyword \"suite\"", keywords);
            Assert.DoesNotContain("textViewKeyword", _host.Run("tap remove_all_keywords"));

            // With the player turned off there is no library to suggest from.
            _host.Run("tap ic_settings");
            // Turning the player off from the basic settings leaves no player selected. Typing in
            // search must then not put any exception text on the screen.
            _host.Run("pref settings_talvora_basic");
            _host.See("pref turn_off", "No player selected");
            _host.Run("tap ic_search");
            Assert.DoesNotContain("Exception", _host.Run("type search_view pia"));
        }
    }
}

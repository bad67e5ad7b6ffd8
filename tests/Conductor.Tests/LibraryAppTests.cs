using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using AndroidHost;
using TalvoraDevice;
using Xunit;

namespace Conductor.Tests
{
    /// <summary>Browsing the player's library in the app, and the item sheet for its items, as a user drives them.</summary>
    [Collection(Network.Name)]
    public sealed class LibraryAppTests : IDisposable
    {
        private readonly Player _device;
        private readonly AppHost _host;

        /// <summary>A player and the app connected to it, showing the library's albums.</summary>
        public LibraryAppTests()
        {
            var options = Network.Player("Talvora Den", "W20SE", "127.0.0.1");
            options.HttpPort = 80;
            _device = new Player(options).Start();
            var folder = Path.Combine(Path.GetTempPath(), "conductor-app-" + Guid.NewGuid().ToString("N"));
            _host = new AppHost(new HostSettings { Ssid = "Library Wifi", FilesDir = folder });
            _host.Start();
            Assert.True(_host.WaitFor(screen => screen.Contains("item 0: Talvora Den") || screen.Contains("Register this phone"), 60000), _host.Show());
            if (!_host.Show().Contains("Register this phone"))
                _host.Run("dialog item 0");
            Assert.True(_host.WaitFor("Register this phone"));
            _host.Run("type EditText " + _device.ShownPasscode);
            _host.Run("dialog positive");
            Assert.True(_host.WaitFor(screen => Regex.IsMatch(screen, "toolbarTitle \"[1-9/]")), _host.Show());
        }

        public void Dispose()
        {
            _host.Stop();
            TalvoraHelper.DisconnectAsync().Wait();
            _device.Dispose();
        }

        /// <summary>Selects tab N of the browser and waits for its list.</summary>
        private string Tab(int index, string shows)
        {
            _host.Run("row viewTypeTabs " + index);
            Assert.True(_host.WaitFor(shows), _host.Show());
            return _host.Show();
        }

        private static Talvora.Core.Player.IPlayerController Controller => TalvoraHelper.CurrentTalvora.Controller;

        [Fact]
        public void TabsShowEachListWithItsTitleAndCount()
        {
            var screen = _host.Show();
            foreach (var title in new[] { "All tracks", "All albums", "All artists", "All genres", "All composers", "All conductors", "Folders" })
                Assert.Contains($"TabView \"{title}\"", screen);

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
            _host.Run("menu Layout");
            Assert.Contains("textViewSongTitle \"Blue Hours\"", _host.Run("menu List"));
            _host.Run("menu Layout");
            Assert.Contains("AlbumTile \"Blue Hours\"", _host.Run("menu Large grid"));
            _host.Run("menu Layout");
            var screen = _host.Run("menu Medium grid");
            Assert.Contains("AlbumCover", screen);
            Assert.DoesNotContain("AlbumTile", screen);
        }

        [Fact]
        public void ArtistsComposersConductorsAndGenresOpenTheirAlbumsOnATitledPage()
        {
            foreach (var (tab, list, name) in new[] { (2, "artist_recyclr_view", "ArtistName"), (3, "genre_recycler_view", "textViewGenre"), (4, "composer_recycler_view", "ArtistName"), (5, "conductor_recycler_view", "ArtistName") })
            {
                var first = Tab(tab, list).Split('\n').First(l => l.Contains(name + " \"")).Split('"')[1];
                _host.Run($"row {list} 0");
                Assert.True(_host.WaitFor($"album_title \"{first}\""), _host.Show());
                Assert.Contains("viewpager_change_view_type", _host.Show());
                _host.Run("back");
            }

            Tab(2, "artist_recyclr_view");
            _host.Run("row artist_recyclr_view 0");
            var rows = _host.Run("tap viewpager_change_view_type");
            Assert.Contains("AutoCompleteTextView search_view", rows);
            Assert.Contains("textViewHeader \"Symphonies 5 & 7\"", rows);
            Assert.Contains("textViewSongTitle \"Symphony No. 5: I. Allegro con brio\"", rows);
        }

        [Fact]
        public void AnAlbumOpensItsDetailsAndPlaysAll()
        {
            Tab(1, "album_recycler_view");
            var screen = _host.Run("row album_recycler_view 0");
            Assert.Contains("albumDetail_title \"Blue Hours\"", screen);
            Assert.Contains("albumDetail_subTitle \"2021\"", screen);
            Assert.Contains("albumDetail_artist \"Mara Lindqvist\"", screen);
            Assert.Contains("textViewSongTitle \"Harbour Lights\"", screen);

            _host.Run("tap albumDetail_playButton");
            Assert.True(_host.WaitFor(_ => Controller.Queue.Count == 3));
            Assert.Equal(new[] { "Blue Hour", "Harbour Lights", "Quiet Rain" }, Enumerable.Range(0, 3).Select(i => Controller.Queue[i].Title));
        }

        [Fact]
        public void ASongTapQueuesItAtTheEndAndACoverTapAfterTheCurrentSong()
        {
            Tab(0, "recycler_view");
            _host.Run("row recycler_view 0 imageViewMore");
            _host.Run("tap buttonPlayNow");
            Assert.True(_host.WaitFor("current_song_title \"After Hours\""), _host.Show());

            _host.Run("row recycler_view 1");
            Assert.True(_host.WaitFor(_ => Controller.Queue.Count == 2));
            _host.Run("row recycler_view 2 imageViewCover");
            Assert.True(_host.WaitFor(_ => Controller.Queue.Count == 3));
            Assert.Equal(new[] { "After Hours", "Blue Hour", "Aurora" }, Enumerable.Range(0, 3).Select(i => Controller.Queue[i].Title));
        }

        [Fact]
        public void FoldersEnterGoUpAndBackQueueASongAndOpenTheSheet()
        {
            Tab(6, "textViewTitle \"Music\"");
            foreach (var name in new[] { "Music", "Jazz", "Mara Lindqvist", "Blue Hours" })
            {
                var row = _host.Show().Split('\n').Where(l => l.Contains("textViewTitle")).ToList().FindIndex(l => l.Contains($"\"{name}\""));
                _host.Run("row folder_recycler_view " + row);
                Assert.True(_host.WaitFor($"toolbarTitle \"{name}\""), _host.Show());
            }
            Assert.Contains("textViewTitle \"1-02 Harbour Lights.flac\"", _host.Show());

            _host.Run("row folder_recycler_view 1");
            Assert.True(_host.WaitFor(_ => Controller.Queue.Count == 1 && Controller.Queue[0].Title == "Harbour Lights"));

            var sheet = _host.Run("tap more_button");
            Assert.Contains("textViewTitle \"\"/Music/Jazz/Mara Lindqvist/Blue Hours\"\"", sheet);
            Assert.Contains("textViewDetail \"3 files\"", sheet);
            _host.Run("back");

            Assert.Contains("toolbarTitle \"Mara Lindqvist\"", _host.Run("back"));
            Assert.Contains("toolbarTitle \"Jazz\"", _host.Run("tap folderUp"));
        }

        [Fact]
        public void TheItemSheetPlaysQueuesRatesMakesPlaylistsAndGoesToTheItem()
        {
            Tab(0, "recycler_view");
            _host.Run("row recycler_view 0 imageViewMore");
            Assert.Contains("rating=3", _host.Run("rate ratingBar 3"));
            _host.Run("back");
            Assert.Contains("rating=3", _host.Run("row recycler_view 0 imageViewMore"));

            _host.Run("tap buttonCreatePlaylist");
            Assert.True(_host.WaitFor("EditText \"Playlist 1\""), _host.Show());
            _host.Run("dialog positive");
            Assert.True(_host.WaitFor(_ => !_host.Show().Contains("-- dialog")));
            _host.Run("row recycler_view 1 imageViewMore");
            _host.Run("tap buttonCreatePlaylist");
            Assert.True(_host.WaitFor("EditText \"Playlist 2\""), _host.Show());
            Assert.Contains("error=\"", _host.Run("type EditText Playlist 1"));
            _host.Run("dialog positive");
            Controller.LoadPlaylistNamesAsync().Wait();
            Assert.Equal(new[] { "Playlist 1" }, Controller.PlaylistNames);

            _host.Run("row recycler_view 1 imageViewMore");
            _host.Run("tap buttonAddToPlaylist");
            _host.Run("dialog item 0");
            _host.Run("row recycler_view 2 imageViewMore");
            _host.Run("tap buttonReplaceQueue");
            Assert.True(_host.WaitFor("current_song_title \"Blue Hour\""), _host.Show());
            _host.Run("row recycler_view 0 imageViewMore");
            _host.Run("tap buttonAddNextQueue");
            _host.Run("row recycler_view 1 imageViewMore");
            _host.Run("tap buttonAddEndPlayback");
            Assert.True(_host.WaitFor(_ => Controller.Queue.Count == 3));
            Assert.Equal(new[] { "Blue Hour", "After Hours", "Aurora" }, Enumerable.Range(0, 3).Select(i => Controller.Queue[i].Title));

            _host.Run("row recycler_view 0 imageViewMore");
            Assert.Contains("albumDetail_title \"Late Night Sessions\"", _host.Run("tap buttonGoToAlbum"));
        }

        [Fact]
        public void EachKindOfItemHasItsSheet()
        {
            Tab(1, "album_recycler_view");
            _host.Run("row album_recycler_view 0");
            Assert.Contains("buttonGoToArtist", _host.Run("tap more"));
            _host.Run("tap buttonPlayRandom");
            Assert.True(_host.WaitFor(_ => Controller.Queue.Count == 3));
            _host.Run("back");

            foreach (var (tab, list, command) in new[] { (2, "artist_recyclr_view", "row artist_recyclr_view 0 More"), (3, "genre_recycler_view", "longrow genre_recycler_view 0"), (4, "composer_recycler_view", "row composer_recycler_view 0 More"), (5, "conductor_recycler_view", "row conductor_recycler_view 0 More") })
            {
                Tab(tab, list);
                Assert.Contains("buttonPlayNow \"Play now\"", _host.Run(command));
                _host.Run("back");
            }

            Tab(0, "recycler_view");
            var sheet = _host.Run("tap more_button");
            Assert.Contains("buttonReplaceQueue", sheet);
            _host.Run("tap buttonReplaceQueue");
            Assert.True(_host.WaitFor(_ => Controller.Queue.Count == 25));
        }
    }
}

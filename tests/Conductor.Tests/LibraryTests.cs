/*
 * Checks the phone's view of a player's music library against the device's own song data. Each
 * test opens a fresh player through OpenAsync, or connects by hand, and waits for the downloaded
 * database to open. It then reads managers, filters, orderings, search, covers, ratings and the
 * folder browser. OpenAsync can also change the device's library and push a "database.updated"
 * notice, and it returns only after the phone reports the update, so assertions never see the old
 * data. Being in the Network collection keeps these tests from running in parallel with other
 * tests in that collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talvora.Core;
using Talvora.Core.Abstractions;
using Talvora.Core.Contents;
using Talvora.Core.Data.DB;
using TalvoraDevice;
using Xunit;

namespace Conductor.Tests
{
    [Collection(Network.Name)]
    public class LibraryTests
    {
        /// <summary>
        /// Connects a phone to a new player and waits until its database is open; then changes the
        /// player's library, if asked, and waits until the phone has it.
        /// </summary>
        private static async Task<TestPlayer> OpenAsync(Action<Player> change = null)
        {
            var player = await TestPlayer.ConnectAsync();
            await WaitUntilOpenAsync(player.Talvora);
            if (change != null)
            {
                // The handler is attached before the change and the push, so an update that
                // arrives quickly is still caught. TrySetResult lets later updates fire without
                // throwing.
                var updated = new TaskCompletionSource<bool>();
                player.Talvora.OnDatabaseUpdated += (s, e) => updated.TrySetResult(true);
                change(player.Device);
                player.Device.Push("database.updated", new { });
                // WaitAsync throws a TimeoutException after five seconds, so a missing update
                // fails the test instead of hanging it.
                await updated.Task.WaitAsync(TimeSpan.FromSeconds(5));
            }
            return player;
        }

        private static async Task WaitUntilOpenAsync(Talvora.Core.Player.ITalvora talvora)
        {
            // Polls up to 250 times at 20 ms each, about five seconds in all, and stops as soon as
            // the database reports open. The assertion after the loop turns a timeout into a
            // failure.
            for (var i = 0; i < 250 && !talvora.Database.IsOpen(); i++)
                await Task.Delay(20);
            Assert.True(talvora.Database.IsOpen());
        }

        [Fact]
        public async Task TheDatabaseDownloadsWithProgressAndOpensAfterConnecting()
        {
            // Registers by hand instead of using OpenAsync, because this test attaches its own
            // download handlers right after connecting.
            using var device = TestPlayer.Start();
            var talvora = TestPlayer.Phone(device);
            var info = await RegisterHelper.GetPasscodeAsync(talvora);
            await RegisterHelper.RegisterAsync(talvora, info.Passcode, device.ShownPasscode);
            var events = new List<string>();
            var progress = new List<Tuple<string, long, long>>();
            var opened = new TaskCompletionSource<bool>();

            // As the app does: it subscribes once ConnectAsync has returned true.
            Assert.True(await talvora.ConnectAsync(TestPlayer.Ssid).ConfigureAwait(false));
            talvora.OnDatabaseOpened += (s, ok) => opened.TrySetResult(ok);
            talvora.OnDBDownloadStarted += (s, e) => events.Add("started");
            talvora.OnDBDownloadProgress += (s, e) => progress.Add(e);

            // The lists are read only after the opened event, so every download event is expected
            // to have arrived by then.
            Assert.True(await opened.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            // Exactly one download start is expected for one connect.
            Assert.Equal(new[] { "started" }, events);
            Assert.All(progress, p => Assert.Equal("library.json", p.Item1));
            // progress[^1] needs at least one progress report. Its two counts being equal shows
            // that the last report covers the whole file.
            Assert.Equal(progress[^1].Item3, progress[^1].Item2);
            Assert.True(talvora.Database.IsOpen());
            // Folder filter names come back in this order, and the folder filter elsewhere is
            // given as a 1-based position in this list.
            Assert.Equal(new[] { "Classic", "Jazz", "Local", "Misc", "Pop" }, talvora.Database.FolderFilters);
            await talvora.DisconnectAsync();
        }

        [Fact]
        public async Task EachViewTypeListsWhatTheDataHolds()
        {
            using var player = await OpenAsync();
            var songs = player.Device.Songs;
            var managers = player.Talvora.Managers;

            // Titles are sorted on both sides, so the comparison does not depend on the manager's
            // default order.
            Assert.Equal(songs.Select(s => s.Title).OrderBy(t => t), managers[EViewType.Song].Cast<ISongFromDB>().Select(s => s.Title).OrderBy(t => t));
            Assert.Equal(player.Device.Albums.Count, managers[EViewType.Album].Count);
            // A song can list several artists, so the device side flattens and de-duplicates them
            // before comparing with the artist manager.
            Assert.Equal(songs.SelectMany(s => s.Artists).Distinct().OrderBy(n => n), player.Talvora.ArtistManager.Select(a => a.ArtistName).OrderBy(n => n));
            Assert.Equal(songs.Select(s => s.Composer).Distinct().Count(), managers[EViewType.Composer].Count);
            // Conductor and genre lists are compared in the order the managers give them, so their
            // default ordering is part of what is tested.
            Assert.Equal(new[] { "Elena Varga", "Tomas Reiter" }, player.Talvora.ConductorManager.Select(c => c.ArtistName));
            Assert.Equal(new[] { "Classical", "Jazz", "Pop", "Rock" }, player.Talvora.GenreManager.Select(g => g.Name));
            // The folder view has no manager in this collection; folders are browsed through
            // CreateFileBrowser instead.
            Assert.Null(managers[EViewType.Folders]);

            var song = player.Talvora.SongManager.Single(s => s.Title == "Polar Night");
            // The song's ArtistName joins both of its artists with a comma, while
            // GetArtistBySongID below yields only the first of them.
            Assert.Equal("The Fjord Quartet, Mara Lindqvist", song.ArtistName);
            Assert.Equal("Northern Lights", song.GetAlbum().AlbumTitle);
            Assert.Equal("Jazz", player.Talvora.GenreManager.GetGenreBySongID(song.dbID).Name);
            Assert.Equal("The Fjord Quartet", player.Talvora.ArtistManager.GetArtistBySongID(song.dbID).ArtistName);
            // Assert.Same shows that looking an album up by a song's path returns the same object
            // the song already holds.
            Assert.Same(song.GetAlbum(), player.Talvora.AlbumManager.GetAlbumByFilePath(song.ItemPath));
            // The display string appends the song's duration, here 8:18, after a middle dot.
            Assert.Equal("The Fjord Quartet, Mara Lindqvist · 8:18", Talvora.Core.Utility.ArtistUtility.GetArtistNameWithDuration(song));
        }

        [Fact]
        public async Task AnArtistsAndAGenresAlbumsAndCovers()
        {
            using var player = await OpenAsync();
            var artist = player.Talvora.ArtistManager.Single(a => a.ArtistName == "Mara Lindqvist");
            var genre = player.Talvora.GenreManager.Single(g => g.Name == "Classical");

            // GetSubManagerOf scopes the album list to one artist or one genre, and the titles
            // come back sorted.
            var artistAlbums = player.Talvora.ArtistManager.GetSubManagerOf(artist).GetAlbums();
            var genreAlbums = player.Talvora.GenreManager.GetSubManagerOf(genre).GetAlbums();

            Assert.Equal(new[] { "Blue Hours", "Late Night Sessions", "Northern Lights" }, artistAlbums.Select(a => a.AlbumTitle));
            Assert.Equal((3, 6), (artist.CountOfAlbums, artist.CountOfSongs));
            Assert.Equal(new[] { "Cello Suites", "Piano Concertos 20 & 21", "Symphonies 5 & 7" }, genreAlbums.Select(a => a.AlbumTitle));
            // This is the third album in the genre list. Its songs are not filled in until
            // LoadSongs is called.
            var album = genreAlbums[2];
            album.LoadSongs();
            // Songs are ordered by disc, then by track within each disc.
            Assert.Equal(new[] { (1, 1), (1, 2), (2, 1), (2, 2) }, album.Songs.Select(s => (s.DiscIndex, s.TrackIndex)));
            Assert.Equal("Aurora Philharmonic", album.GetArtist().ArtistName);

            var albums = player.Talvora.AlbumManager;
            var url = albums.GetLargeSizeBackCoverURLByAlbumID(album.dbID);
            // The back cover is fetched over HTTP from the URL the album manager builds, so the
            // player's cover server must answer.
            var cover = await new System.Net.Http.HttpClient().GetByteArrayAsync(url);
            Assert.Equal((byte)0x5a, cover[56]);
            // FrontCover has to be cast to a byte array. Its first two bytes are checked as an
            // image header.
            Assert.Equal("BM", System.Text.Encoding.ASCII.GetString((byte[])album.FrontCover, 0, 2));
            // An album without covers gives a null front cover, no image at index 0 and no cover
            // URL.
            var demos = albums.Single(a => a.AlbumTitle == "Demos");
            Assert.Null(demos.FrontCover);
            Assert.False(albums.HasImageForAlbumID(demos.dbID, 0));
            Assert.Null(albums.GetLargeSizeFrontCoverURLByAlbumID(demos.dbID));
        }

        [Fact]
        public async Task FiltersNarrowAsTheirRulesSay()
        {
            using var player = await OpenAsync(device =>
            {
                // Ratings are set on the device side, so the phone only sees them once its
                // database updates.
                device.FindSong(1).Rating = 5;
                device.FindSong(4).Rating = 4;
                device.FindSong(17).Rating = 1;
            });
            var library = player.Talvora.Managers;
            var songs = player.Talvora.SongManager;
            var device = player.Device.Songs;

            // Each call applies a filter holding one rule to the song view. It compares the
            // resulting paths with the same rule run over the device's songs.
            void AssertNarrowed(FilterTypes type, object value, Func<LibrarySong, bool> rule)
            {
                library.FilterWith(new DataFilter { [type] = value }, EViewType.Song);
                Assert.Equal(device.Where(rule).Select(s => s.Path).OrderBy(p => p), songs.Select(s => s.ItemPath).OrderBy(p => p));
                // The count must lie between one and one less than all songs, so a filter that
                // matches nothing or everything fails even when both sides agree.
                Assert.InRange(songs.Count, 1, device.Count - 1);
            }

            // The folder filter takes a 1-based position in FolderFilters. With Classic, Jazz,
            // Local, Misc, Pop, Jazz sits at index 1, so the value passed is 2.
            var jazz = player.Talvora.Database.FolderFilters.ToList().IndexOf("Jazz") + 1;
            AssertNarrowed(FilterTypes.Folder, jazz, s => s.Path.StartsWith("/Music/Jazz/"));
            AssertNarrowed(FilterTypes.Recent, 7, s => s.AddedDaysAgo <= 7);
            // Flags from the same group are alternatives: either DSD rate matches any DSF file.
            AssertNarrowed(FilterTypes.AudioProperty, AudioPropertyFilter.Dsd64 | AudioPropertyFilter.Dsd128, s => s.Format == "DSF");
            // Flags from different groups must all hold, so a song must be non-DSD and also
            // 24-bit.
            AssertNarrowed(FilterTypes.AudioProperty, AudioPropertyFilter.DsdNon | AudioPropertyFilter.Bit24, s => s.Format != "DSF" && s.BitWidth == 24);
            AssertNarrowed(FilterTypes.AudioProperty, AudioPropertyFilter.All_Mqa, s => s.Mqa);
            AssertNarrowed(FilterTypes.Rating, new RatingFilterRange(RatingFilter.FourStar, RatingFilter.FiveStar), s => s.Rating >= 4);
            // A range from two stars to not rated covers every song except those rated one star,
            // unrated songs included. Only the song rated 1 drops out.
            AssertNarrowed(FilterTypes.Rating, new RatingFilterRange(RatingFilter.TwoStar, RatingFilter.NotRated), s => s.Rating != 1);

            var filter = new DataFilter { [FilterTypes.Folder] = jazz };
            // The same folder filter narrows the album view too, and library.Filter passes the
            // active filter on to the per-artist counts.
            library.FilterWith(filter, EViewType.Album);
            Assert.Equal(new[] { "Blue Hours", "Northern Lights" }, player.Talvora.AlbumManager.Select(a => a.AlbumTitle));
            var mara = player.Talvora.ArtistManager.Single(a => a.ArtistName == "Mara Lindqvist");
            Assert.Equal(2, player.Talvora.AlbumManager.GetAlbumCountOfArtist(mara.dbID, library.Filter));
            Assert.Equal(4, player.Talvora.SongManager.GetSongCountOfArtist(mara.dbID, library.Filter));
        }

        [Fact]
        public async Task AnOrderingIsApplied()
        {
            using var player = await OpenAsync();
            var songs = player.Talvora.SongManager;
            var albums = player.Talvora.AlbumManager;
            // Songs start out ordered by title.
            Assert.Equal(Ordering.Title, songs.CurrentOrder);
            Assert.Contains(Ordering.DateAdded, songs.SupportedOrderings);

            // Songs and albums are ordered independently of each other.
            songs.OrderBy(Ordering.DateAdded);
            albums.OrderBy(Ordering.Year);

            Assert.Equal(Ordering.DateAdded, songs.CurrentOrder);
            // After ordering by date added, the first two songs are compared as a set, so their
            // order between each other does not matter.
            Assert.Equal(new[] { "After Hours", "Last Call" }, songs.Take(2).Select(s => s.Title).OrderBy(t => t));
            // Comparing the years with their own sorted copy shows that the albums are in
            // ascending year order.
            Assert.Equal(albums.Select(a => a.ReleaseYear).OrderBy(y => y), albums.Select(a => a.ReleaseYear));
            // ToString(true, ...) gives the label shown for an ordering in a view.
            Assert.Equal("Date added", Ordering.DateAdded.ToString(true, EViewType.Song));
        }

        [Fact]
        public async Task SearchAndSuggestionsFindByName()
        {
            using var player = await OpenAsync();
            // QueryString holds the search text. SearchFromTop takes this filter and a limit on
            // the number of results.
            var paper = new DataFilter { { FilterTypes.QueryString, "paper" } };

            Assert.Equal(new[] { "Paper Planes", "Paper Planes (Demo)" }, player.Talvora.SongManager.SearchFromTop(paper, 11).Select(s => s.Title));
            Assert.Equal(new[] { "Paper Planes" }, player.Talvora.AlbumManager.SearchFromTop(paper, 11).Select(a => a.AlbumTitle));
            // A single letter matches many songs, and the limit of 3 caps the result at exactly
            // three.
            Assert.Equal(3, player.Talvora.SongManager.SearchFromTop(new DataFilter { { FilterTypes.QueryString, "a" } }, 3).Count);
            // Suggestions match part of a name regardless of letter case.
            Assert.Equal(new[] { "Neon Harbor" }, player.Talvora.Managers[EViewType.Artist].GetSuggestion("HARB"));
            Assert.Equal(new[] { "Harbour Lights" }, player.Talvora.Managers[EViewType.Song].GetSuggestion("har"));

            // A screen binds the rows by the count it read: a filter applied meanwhile changes the
            // list once it counts again.
            var songs = player.Talvora.SongManager;
            // Count here still reads the full library: with 25 songs the last row is index 24.
            var last = songs[songs.Count - 1];
            player.Talvora.Managers.FilterWith(paper, EViewType.Song);
            // Index 24 still returns the old last song after filtering, because the list has not
            // been counted again. Only the Count read below makes it hold the two search results,
            // so these two assertions must stay in this order.
            Assert.Same(last, songs[24]);
            Assert.Equal(2, songs.Count);
        }

        [Fact]
        public async Task ARatingIsKeptByThePlayerAfterReopening()
        {
            using var player = await OpenAsync();
            var updated = new TaskCompletionSource<bool>();
            // Subscribed before the rating is set, so the update the rating causes is not missed.
            player.Talvora.OnDatabaseUpdated += (s, e) => updated.TrySetResult(true);
            var song = player.Talvora.SongManager.Single(s => s.Title == "City Glow");

            // The test expects this assignment to reach the player and come back as a database
            // update.
            song.Rating = 4;

            await updated.Task.WaitAsync(TimeSpan.FromSeconds(5));
            // A second phone on the same device reads the library afresh, so the rating it sees
            // comes from the player's stored data.
            var phone = TestPlayer.Phone(player.Device);
            Assert.True(await phone.ConnectAsync(TestPlayer.Ssid));
            await WaitUntilOpenAsync(phone);
            Assert.Equal(4, phone.SongManager.Single(s => s.Title == "City Glow").Rating);
            await phone.DisconnectAsync();
        }

        [Fact]
        public async Task FoldersAreBrowsedAndANewFolderIsMade()
        {
            using var player = await OpenAsync();
            var browser = player.Talvora.CreateFileBrowser();

            // Browsing starts at the root, which lists the top-level storage folders.
            Assert.True(await browser.MoveToRoot());
            Assert.True(browser.IsRootFolder());
            Assert.Equal(new[] { "Music", "Music_SSD" }, browser.Folders.Select(f => f.Name));
            Assert.True(await browser.EnterTo("Music"));
            Assert.True(await browser.EnterTo("Jazz"));
            // Entering a folder that does not exist returns false and leaves the browser in Jazz,
            // as the name check below shows.
            Assert.False(await browser.EnterTo("Rock"));
            Assert.Equal("Jazz", browser.GetCurrentFolderName());
            Assert.Equal(new[] { "Mara Lindqvist", "The Fjord Quartet" }, browser.GetAllItems().Select(f => f.Name));

            var song = player.Talvora.SongManager.Single(s => s.Title == "Quiet Rain");
            // MoveToContainerFolder opens the folder that holds the given file path.
            Assert.True(await browser.MoveToContainerFolder(song.ItemPath));
            Assert.Equal("Blue Hours", browser.GetCurrentFolderName());
            Assert.All(browser.GetAllItems(), item => Assert.True(item.IsSong));
            // PlayableFolder gathers the playable file paths of the browser's current folder.
            Assert.Contains(song.ItemPath, new PlayableFolder(browser).PlayableFilePaths);
            // Copy is enabled only once an item is checked.
            Assert.False(browser.IsCopyEnabled());
            browser.GetAllItems()[0].Checked = true;
            Assert.True(browser.IsCopyEnabled());

            // This goes from the album folder up to its artist folder, where the new folder is
            // made.
            Assert.True(await browser.GoUp());
            Assert.True(await browser.CreateFolder("Live"));
            // Making a folder that already exists returns false.
            Assert.False(await browser.CreateFolder("Live"));
            // The new folder shows up in the item list only after Refresh rereads it.
            Assert.True(await browser.Refresh());
            var live = browser.GetAllItems().Single(f => f.Name == "Live");
            Assert.True(live.IsFolder);
            // GetFullPath joins the current folder's path with the item's name.
            Assert.Equal("/Music/Jazz/Mara Lindqvist/Live", browser.GetFullPath(live));
        }
    }
}

/*
 * Queue and playback tests drive a connected simulated player through its controller and check the
 * queue and status that it reports back. Song ids index the player's own song list: Paths turns
 * ids into the file paths the controller adds, and Titles turns them into the titles the queue
 * should show, so expectations follow the player's data. Status values are asserted right after
 * each awaited call, so every controller call must have refreshed the status by the time it
 * returns.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Talvora.Core.Contents;
using Talvora.Core.Player;
using Xunit;

namespace Conductor.Tests
{
    [Collection(Network.Name)]
    public class PlaybackTests
    {
        private static string[] Paths(TestPlayer player, params int[] ids) =>
            ids.Select(id => player.Device.FindSong(id).Path).ToArray();

        /// <summary>
        /// Reads the queue by index from 0 up to Count, so the array keeps the queue's current
        /// order.
        /// </summary>
        private static string[] QueueTitles(ITalvora talvora) =>
            Enumerable.Range(0, talvora.Controller.Queue.Count).Select(i => talvora.Controller.Queue[i].Title).ToArray();

        private static string[] Titles(TestPlayer player, params int[] ids) =>
            ids.Select(id => player.Device.FindSong(id).Title).ToArray();

        [Fact]
        public async Task SongsGoWhereTheOptionSays()
        {
            using var player = await TestPlayer.ConnectAsync();
            var controller = player.Talvora.Controller;

            await controller.AddRangeAsync(Paths(player, 4, 5));
            // Adding without an option only queues the songs, and the player stays stopped until
            // Play.
            Assert.Equal(PlayState.Stopped, player.Talvora.Status.State);
            await controller.Play();
            // With song 4 playing, Next inserts song 6 right after it and ahead of 5, and End
            // appends 17 after 5.
            await controller.AddAsync(Paths(player, 6)[0], OptionForAddPosition.Next);
            await controller.AddAsync(Paths(player, 17)[0], OptionForAddPosition.End);
            Assert.Equal(Titles(player, 4, 6, 5, 17), QueueTitles(player.Talvora));

            // PlayNow inserts song 18 after the current track and moves playback to it, so 18 sits
            // at index 1 and the later songs shift down by one.
            await controller.AddAsync(Paths(player, 18)[0], OptionForAddPosition.PlayNow);
            Assert.Equal(Titles(player, 4, 18, 6, 5, 17), QueueTitles(player.Talvora));
            Assert.Equal(1, player.Talvora.Status.CurrentTrackIndex);
            Assert.Equal(player.Device.FindSong(18).Title, player.Talvora.Status.CurrentSong.Title);

            // ReplaceQueue drops the old queue, and playback restarts at index 0 of the two new
            // songs.
            await controller.AddRangeAsync(Paths(player, 19, 20), OptionForAddPosition.ReplaceQueue);
            Assert.Equal(Titles(player, 19, 20), QueueTitles(player.Talvora));
            Assert.Equal(0, player.Talvora.Status.CurrentTrackIndex);
            Assert.Equal(2, player.Talvora.Status.PlaylistLength);
            // TotalDuration sums the queued songs' lengths: 225 + 231 = 456 for songs 19 and 20.
            Assert.Equal(225 + 231, controller.Queue.TotalDuration);

            await controller.AddRangeAsync(Paths(player, 4, 5, 6, 17, 18), OptionForAddPosition.ShuffleAndReplace);
            // Shuffle order is random, so both lists are sorted before comparing; only the set of
            // titles is checked, and playback must have started.
            Assert.Equal(Titles(player, 4, 5, 6, 17, 18).OrderBy(t => t), QueueTitles(player.Talvora).OrderBy(t => t));
            Assert.Equal(PlayState.Playing, player.Talvora.Status.State);
        }

        [Fact]
        public async Task TheStatusFollowsPlayPauseNextPreviousAndSeek()
        {
            using var player = await TestPlayer.ConnectAsync();
            var controller = player.Talvora.Controller;
            var status = player.Talvora.Status;
            var changed = new System.Collections.Generic.List<string>();
            // The handler may run off the test thread, so the list is locked both when it is
            // written and when it is read at the end.
            status.PropertyChanged += (sender, e) => { lock (changed) changed.Add(e.PropertyName); };
            await controller.AddRangeAsync(Paths(player, 17, 20, 4));

            await controller.Play();
            Assert.Equal(PlayState.Playing, status.State);
            // Duration and sampling rate come from the first queued song, 17, once it plays.
            Assert.Equal(214, status.Duration);
            Assert.Equal(44100, status.SamplingRate);
            Assert.Equal((OptionsMQADecodingStatus)0, status.MQADecodingStatus);
            await controller.SeekCurrent(100);
            Assert.Equal(100, status.Elapsed);
            await controller.Pause();
            Assert.Equal(PlayState.Paused, status.State);
            // Waits past a second while paused to show that Elapsed does not advance.
            await Task.Delay(1200);
            Assert.Equal(100, status.Elapsed);

            await controller.Next();
            Assert.Equal(1, status.CurrentTrackIndex);
            // MQADecodingStatus is a flags value, so the second song reports two flags at once.
            Assert.Equal(OptionsMQADecodingStatus.Studio | OptionsMQADecodingStatus._2X, status.MQADecodingStatus);
            // Previous goes back to index 0 and starts the song from its beginning, so Elapsed is
            // 0 again.
            await controller.Previous();
            Assert.Equal(0, status.CurrentTrackIndex);
            Assert.Equal(0, status.Elapsed);
            // Playing a queue item jumps straight to it; index 2 holds song 4.
            await controller.Play(controller.Queue[2]);
            Assert.Equal(player.Device.FindSong(4).Title, status.CurrentSong.Title);
            Assert.Equal(PlayState.Playing, status.State);
            lock (changed)
                Assert.Contains(nameof(ITalvoraStatus.CurrentTrackIndex), changed);
        }

        [Fact]
        public async Task AnAlbumOrAnArtistQueuesItsSongsAndRandomPlayTheWholeLibrary()
        {
            using var player = await TestPlayer.ConnectAsync();
            // The album and artist managers need the library database, which opens some time after
            // connecting, so WaitFor polls for it.
            await WaitFor(() => player.Talvora.Database.IsOpen());
            var talvora = player.Talvora;

            await talvora.Controller.AddAlbumAsync(talvora.AlbumManager.GetAlbumByID(2), OptionForAddPosition.End);
            Assert.Equal(Titles(player, 4, 5, 6), QueueTitles(talvora));
            var mara = talvora.ArtistManager.First(a => a.ArtistName == "Mara Lindqvist");
            // ReplaceQueue swaps the album's three songs for all six of the artist's songs.
            await talvora.Controller.AddArtistAsync(mara, talvora.ArtistManager, OptionForAddPosition.ReplaceQueue);
            Assert.Equal(Titles(player, 4, 5, 6, 22, 23, 3), QueueTitles(talvora));
            var demos = talvora.AlbumManager.GetAlbumByID(9);
            // LoadSongs is called before Songs is read and queued.
            demos.LoadSongs();
            await talvora.Controller.AddRangeAsync(demos.Songs);
            // The artist's six songs plus the album's two make eight.
            Assert.Equal(8, talvora.Controller.Queue.Count);

            await talvora.SongManager.PlayRandomAsync();
            // PlayRandomAsync queues every song in the library in random order; sorting both sides
            // makes the comparison independent of that order.
            Assert.Equal(talvora.SongManager.Select(s => s.Title).OrderBy(t => t), QueueTitles(talvora).OrderBy(t => t));
            Assert.Equal(PlayState.Playing, talvora.Status.State);
        }

        /// <summary>
        /// Polls every 50 ms and fails with "waited too long" once five seconds have passed.
        /// </summary>
        private static async Task WaitFor(Func<bool> condition)
        {
            var waited = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(waited.Elapsed < TimeSpan.FromSeconds(5), "waited too long");
                await Task.Delay(50);
            }
        }
    }
}

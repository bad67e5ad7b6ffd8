/*
 * Drives the app running in a host with text commands such as tap, row, drag, swipe, key and menu,
 * and reads each screen back as a text dump to match against. Player-side actions go through
 * Controller, which reads the current player on every use, so it follows restarts and reconnects.
 * Each test builds its own TestApp and ends it in Dispose. Connect pairs the app and, when given
 * songs, replaces the queue and waits until the first one shows. Has, WaitFor and Press put the
 * current screen dump into their failure messages.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using AndroidHost;
using Talvora.Core;
using Talvora.Core.Abstractions;
using Talvora.Core.Data.Services;
using Talvora.Core.Player;
using TalvoraDevice;
using Xunit;

namespace Conductor.Tests
{
    /// <summary>The app in the host: now playing, the queue, playlists, volume and the notification.</summary>
    [Collection(Network.Name)]
    public sealed class NowPlayingAppTests : IDisposable
    {
        private const string BlueHour = "/Music/Jazz/Mara Lindqvist/Blue Hours/1-01 Blue Hour.flac";
        private const string HarbourLights = "/Music/Jazz/Mara Lindqvist/Blue Hours/1-02 Harbour Lights.flac";
        private const string QuietRain = "/Music/Jazz/Mara Lindqvist/Blue Hours/1-03 Quiet Rain.flac";

        // The player's services are logged in from its start, before the app asks which are.
        private readonly TestApp _app = new TestApp("A100", "qobuz:anna:sonata-42", "tidal:anna@example.com:wave-7");
        private AppHost _host => _app.Host;

        public void Dispose() => _app.Dispose();

        /// <summary>
        /// Read on each use rather than stored, so it always targets the player connected at that
        /// moment.
        /// </summary>
        private static IPlayerController Controller => TalvoraHelper.CurrentTalvora.Controller;

        /// <summary>Starts the app, pairs it with the player, and has the player play these songs as its queue.</summary>
        private void Connect(params string[] songs)
        {
            _app.Connect();
            if (songs.Length > 0)
            {
                // Blocks until the player takes the new queue. The wait below relies on the first
                // song passed being Blue Hour, as it is for every caller.
                Controller.AddRangeAsync(songs, OptionForAddPosition.ReplaceQueue).Wait();
                Assert.True(_host.WaitFor("current_song_title \"Blue Hour\""), _host.Show());
            }
        }

        /// <summary>
        /// The failure message carries the whole screen, so a failure shows what was there.
        /// </summary>
        private static void Has(string text, string screen) => Assert.True(screen.Contains(text), text + " is not on the screen:\n" + screen);

        /// <summary>Taps a button of the player screen until it shows the text: the screen takes one tap a second.</summary>
        private void Press(string id, string text)
        {
            // Each try taps and checks that tap's own output. On a miss it waits up to 1.5
            // seconds, longer than the screen's one tap a second, before tapping again. After
            // three misses the final WaitFor decides.
            for (var tries = 0; tries < 3 && !_host.Run("tap " + id).Contains(text); tries++)
            {
                if (_host.WaitFor(text, 1500))
                {
                    return;
                }
            }
            WaitFor(text);
        }

        private void WaitFor(string text) => Assert.True(_host.WaitFor(text), _host.Show());

        /// <summary>
        /// The pattern's IsMatch is the predicate the host checks against each screen.
        /// </summary>
        private void WaitFor(Regex pattern) => Assert.True(_host.WaitFor(pattern.IsMatch), _host.Show());

        [Fact]
        public void MiniPlayerShowsTheSongAndPlaysPausesSkipsAndOpensThePlayer()
        {
            Connect(BlueHour, HarbourLights);
            var screen = _host.Show();
            Has("current_song_detail \"Mara Lindqvist\"", screen);
            Has("current_song_cover image=bytes", screen);
            // The progress value must be above zero, showing that the song is playing.
            WaitFor(new Regex("current_song_progress progress=[1-9][0-9]*/254"));

            _host.See("tap play_button", "play_button image=drawable/ic_play_circle_35dp");
            // The icon turns at the tap; the next tap reads the state the player reports back.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => TalvoraHelper.CurrentTalvora.Status.State == PlayState.Paused, 20000));
            // Once the player has reported the pause, this tap resumes playback and the pause icon
            // returns.
            _host.See("tap play_button", "play_button image=drawable/ic_pause_circle_35dp");

            _host.See("tap next", "current_song_title \"Harbour Lights\"");
            // Previous right after next goes back one song, because the new song is still within
            // its first seconds.
            _host.See("tap previous", "current_song_title \"Blue Hour\"");

            // Past 4 seconds, previous starts the song again.
            Controller.SeekCurrent(100).Wait();
            // Waits until the seek shows on screen before tapping previous, so the tap lands past
            // the four-second mark.
            WaitFor(new Regex("progress=10[0-9]/254"));
            _host.Run("tap previous");
            // Progress back near the start with the title unchanged shows that the song restarted
            // instead of moving back.
            WaitFor(new Regex("progress=[0-3]/254"));
            Has("current_song_title \"Blue Hour\"", _host.Show());

            _host.See("tap player_container", "== PlayerActivity");

            // Back on the main screen, and out of the app: its screens leave no handler on the player's status.
            _host.Run("back");
            _host.Run("back");
            // A count of zero shows that these screens removed their status handlers when they
            // went away.
            Assert.Equal(0, StatusHandlers("QueueFragment"));
            Assert.Equal(0, StatusHandlers("MiniPlayerFragment"));
        }

        /// <summary>The handlers of the player's status changes that this type of the app's screens added.</summary>
        private static int StatusHandlers(string type)
        {
            var status = TalvoraHelper.CurrentTalvora.Status;
            // HostAssert.Handlers lists the delegates attached to the status object's
            // PropertyChanged event. Target is null for static handlers, hence the
            // null-conditional check.
            return HostAssert.Handlers(status.GetType(), status, "PropertyChanged").Count(h => h.Target?.GetType().Name == type);
        }

        [Fact]
        public void PlayerScreenShowsTheSongAndDrivesThePlayer()
        {
            Connect(BlueHour, HarbourLights);
            // The data line appearing marks the player screen as loaded.
            _host.See("tap player_container", "data_container \"FLAC");
            var screen = _host.Show();
            Has("currentsongTextview \"Blue Hour\"", screen);
            Has("currentsongArtistAlbum \"Mara Lindqvist\"", screen);
            Has("currentsongAlbum \"Blue Hours\"", screen);
            // The data line joins format, sample rate, genre, bit rate, bit width and file size
            // with middle dots.
            Has("data_container \"FLAC · 96kHz · Jazz · 3100kbps · 24bit · 93.9 MB\"", screen);

            // The second tab shows the back cover from the player's cover URL.
            _host.See("row tab_layout 1", "cover image=http://127.0.0.1/cover/2/back");
            _host.See("tap cover", "constraints=layout/expanded_player_layout");
            _host.See("tap more", "== PlayerDetailActivity");
            _host.See("back", "== PlayerActivity");
            // After coming back from the detail screen, a tap on the cover reports no layout
            // change.
            Assert.DoesNotContain("constraints=", _host.Run("tap cover"));

            _host.Run("seek seekbar 100");
            WaitFor(new Regex("elapsed \"1:4[0-9]\""));
            // The newline after the icon name makes the match exact, so a longer icon name or a
            // trailing alpha cannot satisfy it.
            Press("play", "play image=drawable/ic_play" + Environment.NewLine);
            Press("play", "play image=drawable/ic_pause");
            Press("next", "currentsongTextview \"Harbour Lights\"");
            Press("previous", "currentsongTextview \"Blue Hour\"");
            // An alpha of 0.5 marks shuffle as off; the same line without it means shuffle is on.
            Has("ImageView shuffle alpha=0.5", _host.Show());
            Press("shuffle", "ImageView shuffle" + Environment.NewLine);
            Has("repeat image=drawable/ic_repeat_all alpha=0.5", _host.Show());
            // Repeat cycles from off (shown dimmed) to all, then to one track, then back to off.
            Press("repeat", "repeat image=drawable/ic_repeat_all" + Environment.NewLine);
            Press("repeat", "repeat image=drawable/ic_repeat_track");
            Press("repeat", "repeat image=drawable/ic_repeat_all alpha=0.5");
            Press("shuffle", "ImageView shuffle alpha=0.5");

            _host.Run("rate ratingBar 4");
            // A new start reads the song playing from the player, with the library's rating.
            _app.Restart();
            _app.WaitForLibrary();
            _host.See("tap player_container", "ratingBar rating=4");

            _host.See("tap currentsongLyrics", "The city turns to blue");
            // Moving to the next song while the lyrics are open updates their title. Back on the
            // player screen, the lyrics button is not shown for that song.
            Controller.Next().Wait();
            WaitFor("title \"Harbour Lights\"");
            _host.See("back", "currentsongTextview \"Harbour Lights\"");
            Assert.DoesNotContain("currentsongLyrics", _host.Show());

            screen = _host.Run("tap more");
            Has("== PlayerDetailActivity", screen);
            Has("textViewValue \"Harbour Lights\"", screen);
        }

        [Fact]
        public void PlayerScreenFavouritesAStreamingTrack()
        {
            Connect();
            // A streaming track is played with no local queue. It shows no rating bar, and its
            // favourite icon changes when tapped.
            Controller.AddAsync("qobuz://track/q-t1", OptionForAddPosition.PlayNow).Wait();
            WaitFor("current_song_title \"Aria\"");

            var screen = _host.Run("tap player_container");
            Assert.DoesNotContain("ratingBar", screen);
            // The current favourite icon is captured so the wait below detects any change of
            // image, whichever state it started in.
            var before = Regex.Match(screen, "ImageView favorite image=\\S+").Value;
            Assert.NotEmpty(before);
            _host.Run("tap favorite");
            Assert.True(_host.WaitFor(s => !s.Contains(before)), _host.Show());
        }

        [Fact]
        public void QueueListsMarksPlaysMovesAndClears()
        {
            Connect(BlueHour, HarbourLights, QuietRain);
            Has("badge_number \"3\"", _host.Show());
            // Seven more copies make ten songs, and the badge caps at nine plus.
            Controller.AddRangeAsync(Enumerable.Repeat(HarbourLights, 7)).Wait();
            WaitFor("badge_number \"9+\"");

            var screen = _host.Run("tap ic_queue");
            Assert.DoesNotContain("badge_number", screen);
            // The playtime shows the queue's total length, then the playing position over the song
            // count.
            Has("queue_playtime \"48:58, 1/10\"", screen);
            Assert.Matches("row 0\\s+LinearLayout linearLayoutContent \\[highlighted\\]", screen);

            // Tapping row 2 plays the third song, so the position reads 3/10 and that row is
            // highlighted.
            _host.See("row queue_recyclerview 2", "queue_playtime \"48:58, 3/10\"");
            Assert.Matches("row 2\\s+LinearLayout linearLayoutContent \\[highlighted\\]", _host.Show());
            _host.See("row queue_recyclerview 0 imageViewMore", "textViewTitle \"Blue Hour\"");
            _host.Run("back");

            // Dragging the playing row to the top makes it position 1 while the total stays the
            // same.
            _host.See("drag queue_recyclerview 2 0", "queue_playtime \"48:58, 1/10\"");
            Assert.Matches("row 0\\s+LinearLayout linearLayoutContent \\[highlighted\\]\\s+\\S+ \\S+ \\S+\\s+TextView textViewQueueTitle \"Quiet Rain\"", _host.Show());
            // Swiping row 1 removes Blue Hour: the total drops from 48:58 to 44:44, which is its
            // length of 4:14, and the count drops to 9.
            _host.See("swipe queue_recyclerview 1", "queue_playtime \"44:44, 1/9\"");
            Assert.DoesNotContain("\"Blue Hour\"", _host.Show());

            _host.Run("tap queue_swap");
            // Swap takes effect only after its dialog is confirmed.
            _host.Run("dialog positive");
            _host.See("tap queue_consume", "\"Consume\" [on]");
            _host.Run("tap queue_repeat");
            // \r?\n matches either line ending in the dump. A repeat line that ends right after
            // its icon means repeat is on.
            WaitFor(new Regex("queue_repeat image=drawable/baseline_repeat_24\r?\n"));
            _host.Run("tap queue_shuffle");
            WaitFor(new Regex("queue_shuffle\r?\n"));

            _host.Run("tap queue_save");
            _host.Run("type playlist_name Evening");
            _host.Run("tap playlist_save");
            // The saved queue appears among the player's playlists.
            Assert.Contains("Evening", Controller.PlaylistNames.ToList());

            _host.Run("tap queue_clear");
            // Clearing all but the playing song leaves one song of 4:36. A full clear then empties
            // both the playtime and the list.
            _host.See("menu Clear all but the playing song", "queue_playtime \"4:36, 1/1\"");
            _host.Run("tap queue_clear");
            _host.See("menu Clear", "queue_playtime \"\"");
            Assert.DoesNotContain("row 0", _host.Show());
        }

        [Fact]
        public void PlaylistsListRecentFirstLoadIntoTheQueueAndDeleteAfterAsking()
        {
            Connect(BlueHour, HarbourLights);
            Controller.AddToPlaylistAsync("Evening", new[] { QuietRain, HarbourLights }).Wait();
            _host.Run("tap ic_queue");
            var screen = _host.Run("row queue_tab 1");
            // Recently played is listed first, before the saved playlist.
            Assert.Matches("row 0\\s+TextView textViewPlaylist \"Recently played[^\"]*\"\\s+row 1\\s+TextView textViewPlaylist \"Evening\"", screen);

            // Tapping a playlist loads it into the queue and switches back to the queue tab, where
            // its first song then plays.
            _host.See("row recycler_view 1", "TabView \"Queue\" [on]");
            WaitFor("queue_playtime \"9:37, 1/2\"");
            Has("current_song_title \"Quiet Rain\"", _host.Show());

            _host.Run("row queue_tab 1");
            // Deleting asks first, and confirming returns to the list without the playlist.
            _host.See("row recycler_view 1 imageViewDelete", "Delete this playlist?");
            _host.See("dialog positive", "Recently played");
            Assert.DoesNotContain("Evening", _host.Show());
        }

        [Fact]
        public void VolumeKeysOpenTheDialogThatSetsThePlayerAndCloses()
        {
            Connect();
            // The player's volume control is read after connecting.
            Assert.True(_host.WaitFor(_ => TalvoraHelper.CurrentTalvora?.VolumeController != null), _host.Show());
            // A second player at another address is registered with the phone, so it can be
            // connected while the dialog is open.
            using var hall = TestPlayer.Start("Talvora Hall", "A100", "127.0.0.2");
            var phone = TestPlayer.Phone(hall);
            RegisterHelper.RegisterAsync(phone, RegisterHelper.GetPasscodeAsync(phone).Result.Passcode, hall.ShownPasscode).Wait();
            // The volume key opens the dialog, which shows the current volume.
            _host.See("key volumeup", "VolumeText \"40\"");
            // A player connecting while the dialog is up is the one the dialog then sets.
            Task<ConnectionState> connecting = null;
            // The connect runs through Host.Invoke with the main activity, and Result then blocks
            // until it finishes.
            Host.Invoke(() => connecting = TalvoraHelper.ConnectWithDialogAsync(phone, MainActivity.Instance));
            Assert.Equal(ConnectionState.Successed, connecting.Result);
            // Each change shows when the player's answer comes back, which may be after the UI settles.
            _host.See("tap VolumeUp", "VolumeText \"41\"");
            // CurrentVolume is a string, so it is compared as "41".
            Assert.Equal("41", TalvoraHelper.CurrentTalvora.VolumeController.CurrentVolume);
            _host.See("tap VolumeDown", "VolumeText \"40\"");
            _host.See("tap VolumeMute", "VolumeMuteIcon image=drawable/ic_volume_off");
            _host.Run("tap VolumeInput");
            _host.See("menu Optical", "VolumeInputText \"Optical\"");
            _host.See("tap Phase", "PhaseText \"Phase-\"");
            _host.Run("tap VolumeOutput");
            _host.See("menu Headphone", "VolumeOutputText \"Headphone\"");

            Has("VolumeDialog", _host.Show());
            // With no further input the dialog closes on its own within eight seconds.
            Assert.True(_host.WaitFor(s => !s.Contains("VolumeDialog"), 8000), _host.Show());
            // After closing, the dialog leaves no handler on TalvoraConnected. Null is passed as
            // the instance because the event is static.
            Assert.DoesNotContain(HostAssert.Handlers(typeof(TalvoraHelper), null, nameof(TalvoraHelper.TalvoraConnected)), d => d.Target is Conductor.Dialogs.VolumeDialog);
        }

        [Fact]
        public void NotificationFollowsTheSongAndRemovingTheTaskLogsOutAndDisconnects()
        {
            Connect(BlueHour, HarbourLights);
            // The notification shows the title and the artist separated by a bar.
            WaitFor("notification: Blue Hour | Mara Lindqvist");
            Controller.Next().Wait();
            WaitFor("notification: Harbour Lights | Mara Lindqvist");

            // The services the player has logged in are known from the connect on.
            _host.See("menu Service", "  TIDAL");
            _host.Run("back");

            // Removing the task disconnects the player and clears the notification.
            _host.Run("removetask");
            Assert.True(_host.WaitFor(_ => TalvoraHelper.CurrentTalvora == null), _host.Show());
            Assert.DoesNotContain("notification:", _host.Show());
            _app.Restart();
            _app.WaitForLibrary();
            // After a restart, a service that was logged in before is no longer listed.
            Assert.DoesNotContain("  Qobuz", _host.Run("menu Service"));
        }
    }
}

/*
 * UI tests of the settings pages run the app inside a scripted host. Run sends a command, such as
 * a tap, a typed text or a dialog button, and returns the screen as text. See pairs a command with
 * text expected on the screen afterwards, WaitFor polls the screen for text or a condition, and
 * Show returns the screen, which is used as the failure message. Each test gets a fresh TestApp
 * with its own player plus a second player on another loopback address, so rows 0 and 1 of the
 * picker are those two players. Dispose stops both.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using AndroidHost;
using Newtonsoft.Json.Linq;
using Talvora.Core;
using Talvora.Core.Player;
using Talvora.Core.Player.DeviceControl;
using TalvoraDevice;
using Xunit;

namespace Conductor.Tests
{
    /// <summary>The player's settings in the app in the host, as a user drives them.</summary>
    [Collection(Network.Name)]
    public sealed class PlayerSettingsAppTests : IDisposable
    {
        private readonly TestApp _app = new TestApp();
        private readonly Player _other = TestApp.StartPlayer("Talvora Hall", "A100", "127.0.0.2");
        /// <summary>
        /// Expression-bodied, so each read returns the app's current host and device.
        /// </summary>
        private AppHost _host => _app.Host;
        private Player _device => _app.Device;

        public void Dispose()
        {
            // The app is stopped before the second player it may still be connected to.
            _app.Dispose();
            _other.Dispose();
        }

        /// <summary>Starts the app, connects to the player at that row (Talvora Den, Talvora Hall) and opens the settings.</summary>
        private void OpenSettings(int row = 0)
        {
            _app.Start();
            // Waits for the picker's first row before pairing, then for the library, so the
            // settings page opens with a connected player.
            Assert.True(_host.WaitFor("item 1: Talvora"), _host.Show());
            _app.Pair(row, row == 0 ? _device : _other);
            _app.WaitForLibrary();
            // The expected text ends right after the title, without the [disabled] marker that
            // this entry shows when no player is connected.
            _host.See("tap ic_settings", "pref settings_talvora_basic \"Player information\" \n");
        }

        [Fact]
        public void SettingsNeedAPlayerAndShowTheCurrentOne()
        {
            _app.Start();
            Assert.True(_host.WaitFor("item 1: Talvora"));
            // Dismisses the picker without choosing, so settings open with no player.
            _host.Run("dialog negative");
            var screen = _host.Run("tap ic_settings");
            // Player information stays disabled without a player, while Version can be opened.
            Assert.Contains("pref settings_talvora_basic \"Player information\"  [disabled]", screen);
            Assert.Contains("pref settings_version \"Version\" \n", screen);

            // The Player entry opens the picker again; picking row 1 connects the second player,
            // which is then shown with its address.
            _host.See("pref settings_talvora", "Select a player");
            _app.Pair(1, _other);
            Assert.True(_host.WaitFor("pref settings_talvora \"Player\" Talvora Hall (127.0.0.2)"), _host.Show());
            // Advanced is listed once a player is connected.
            Assert.Contains("pref settings_advanced \"Advanced\" \n", _host.Show());
        }

        [Fact]
        public void PlayerInformationRefusesABadNameAndSetsLanguageAndTime()
        {
            OpenSettings();
            _host.Run("pref settings_talvora_basic");
            _host.Run("pref rename");
            // An empty name is refused with the allowed-characters message, and the dialog is
            // closed before the next try.
            _host.Run("type EditText ");
            _host.See("dialog positive", "Use only letters, digits and hyphens.");
            _host.Run("dialog positive");
            _host.Run("pref rename");
            // "Den-0123456789ab" is 4 + 12 = 16 characters, one too many for the under-16 rule.
            _host.Run("type EditText Den-0123456789ab");
            _host.See("dialog positive", "The name must be shorter than 16 characters.");
            _host.Run("dialog positive");

            _host.Run("pref language");
            // Picks the sixth item (index 5), whose name the Language summary then shows.
            _host.See("dialog item 5", "pref language \"Language\" Deutsch");
            _host.Run("pref dateTime");
            // The Date and time summary starts with the phone's local time zone id.
            _host.See("dialog positive", $"pref dateTime \"Date and time\" {TimeZoneInfo.Local.Id}, ");

            // A valid rename drops the connection, so Player reads No player selected, and the
            // picker then lists the player under its new name and address.
            _host.Run("pref rename");
            _host.Run("type EditText Den-2");
            _host.See("dialog positive", "pref settings_talvora \"Player\" No player selected");
            _host.See("pref settings_talvora", "Den-2 | (IP: 127.0.0.1)");
            _host.Run("dialog negative");
        }

        [Fact]
        public void TurningThePlayerOffDropsIt()
        {
            OpenSettings();
            _host.Run("pref settings_talvora_basic");
            // Turning the player off drops it from the settings.
            _host.See("pref turn_off", "No player selected");
        }

        [Fact]
        public void APlayerThatRestartedIsFollowedOnceWhenConnectedAgain()
        {
            OpenSettings();
            // The phone object is kept before the restart so that the same object can be connected
            // again afterwards.
            var talvora = TalvoraHelper.CurrentTalvora;
            _host.Run("pref settings_talvora_basic");
            _host.See("pref restart", "No player selected");
            Task<ConnectionState> connecting = null;
            // The connect call is started inside Host.Invoke with the main activity, and Result
            // blocks the test until it reports Successed.
            Host.Invoke(() => connecting = TalvoraHelper.ConnectWithDialogAsync(talvora, MainActivity.Instance));
            Assert.Equal(ConnectionState.Successed, connecting.Result);

            var changes = 0;
            // Counts SongChanged raises to show that the reconnected player is followed only once.
            EventHandler<SongChangedEventArgs> count = (sender, e) => changes++;
            TalvoraHelper.SongChanged += count;
            talvora.Controller.AddAsync("/Music/Jazz/Mara Lindqvist/Blue Hours/1-01 Blue Hour.flac", OptionForAddPosition.PlayNow).Wait();
            Assert.True(_host.WaitFor(_ => changes > 0), _host.Show());
            // One more screen command passes before the handler is removed and the count checked,
            // so a repeated raise would also be counted.
            _host.Run("screen");
            TalvoraHelper.SongChanged -= count;
            Assert.Equal(1, changes);
        }

        [Fact]
        public void DiskInformationFormatsOnlyAfterDeleteAndCopiesFromUsb()
        {
            OpenSettings();
            _host.See("pref settings_disk_information", "pref usb_status \"Status\" USB storage ready");
            var screen = _host.Show();
            Assert.Contains("pref hdd_status0 \"Status\" Normal", screen);
            Assert.Contains("pref usb_status \"Status\" USB storage ready", screen);
            // Used reads the first disk's used-space line afresh from the screen on every call, so
            // comparing its text before and after shows a change.
            string Used() => Regex.Match(_host.Show(), "pref hdd_space_used0 .*").Value;
            var used = Used();
            // A drive added to the player while the page is open (the stand-in's disks, which it reads at each request).
            var disks = (JArray)((JObject)typeof(Player).GetProperty("SettingsFile", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_device))["disks"];
            // The clone of the second disk entry is added under the player's Gate lock, because
            // the player reads the same array while serving requests.
            lock (_device.Gate) disks.Add(disks[1].DeepClone());
            // No crash line for three seconds means the open page copes with the disk list
            // changing underneath it.
            Assert.False(_host.WaitFor("crash:", 3000), _host.Show());

            _host.Run("pref hdd_format0");
            // "Delete" is not accepted and leaves the format confirmation open; only the
            // lower-case "delete" starts formatting.
            _host.Run("type EditText Delete");
            _host.See("dialog positive", "-- dialog: Format the disk");
            _host.Run("type EditText delete");
            _host.See("dialog positive", "The disk is being formatted.");
            _host.Run("dialog positive");
            // Formatting is finished when the used-space line changes from its earlier text.
            Assert.True(_host.WaitFor(_ => Used() != used), _host.Show());

            used = Used();
            // Copying from USB then changes the used space again, which is compared with the value
            // read after formatting.
            _host.Run("pref usb_copy");
            Assert.True(_host.WaitFor(_ => Used() != used), _host.Show());
        }

        [Fact]
        public void AdvancedShowsTheModelsSectionsAndChangesThePlayer()
        {
            OpenSettings();
            // The first player's Advanced page has a dual-wire section but no volume section, and
            // fade starts on.
            _host.See("pref settings_advanced", "pref settings_fade \"Fade in and out\"  [on]");
            var screen = _host.Show();
            Assert.Contains("pref dual_wire_section", screen);
            Assert.DoesNotContain("pref volume_section", screen);
            Assert.Contains("pref settings_fade \"Fade in and out\"  [on]", screen);
            _host.Run("pref settings_fade");
            _host.Run("back");
            // Leaving the page and reopening it shows fade off, so the toggle outlasts the page.
            _host.See("pref settings_advanced", "pref settings_fade \"Fade in and out\"  [off]");

            _host.Run("back");
            // Switching to the second player changes which sections appear: volume shows, dual
            // wire goes.
            _host.Run("pref settings_talvora");
            _app.Pair(1, _other);
            Assert.True(_host.WaitFor("Talvora Hall (127.0.0.2)"), _host.Show());
            _host.See("pref settings_advanced", "pref volume_section");
            screen = _host.Show();
            Assert.Contains("pref volume_section", screen);
            Assert.DoesNotContain("pref dual_wire_section", screen);
        }

        [Fact]
        public void VersionShowsTheAppThePlayerAndThePhone()
        {
            OpenSettings();
            _host.See("pref settings_version", "pref system_software_version \"System software version\" 3.1.11");
            var screen = _host.Show();
            Assert.Contains("pref app_version \"App version\" 1.0 (1)", screen);
            Assert.Contains("pref system_software_version \"System software version\" 3.1.11", screen);
            // The IP address shown is that of the connected first player, which listens on
            // 127.0.0.1.
            Assert.Contains("pref ip_address \"IP address\" 127.0.0.1", screen);
            Assert.Contains($"pref timezone \"Time zone\" {TimeZoneInfo.Local.Id}", screen);
            Assert.Contains("pref copyright \"Copyright\" ©", screen);
        }

        [Fact]
        public void ScannerRunsACleanScan()
        {
            OpenSettings();
            _host.See("pref settings_scanner", "pref clean_scan \"Clean scan\"");
            // A clean scan reports when the library has been rebuilt.
            _host.See("pref clean_scan", "The library was built again.");
        }

        [Fact]
        public void CopyTicksSongsInTheFolderTabAndShowsTheProgressUntilDone()
        {
            OpenSettings();
            _host.Run("tap ic_browser");
            // Tab 6 is the folder view, which opens at Music; each tap on row 0 goes one folder
            // deeper until the song rows are reached.
            _host.See("row viewTypeTabs 6", "textViewTitle \"Music\"");
            foreach (var folder in new[] { "Classic", "Bach", "Cello Suites", "1-01 Suite" })
            {
                _host.Run("row folder_recycler_view 0");
                Assert.True(_host.WaitFor(folder), _host.Show());
            }
            // Ticking the first two rows selects them; the Copy menu then opens a target picker on
            // the SSD.
            _host.Run("row folder_recycler_view 0 checkBoxFolder");
            _host.Run("row folder_recycler_view 1 checkBoxFolder");
            _host.See("menu Copy all songs", "textViewTitle \"Music_SSD\"");
            // Copy here stays disabled until a target folder is ticked.
            Assert.Contains("copySelect_startCopy \"Copy here\" [disabled]", _host.Show());
            _host.See("row copySelect_recycler 1", "textViewTitle \"Local\"");
            // A new folder, Live, is created under Local, and ticking it enables Copy here with
            // that folder as the target.
            _host.Run("tap copySelect_newFolder");
            _host.Run("type EditText Live");
            _host.See("dialog positive", "The folder Live was created.");
            _host.See("dialog positive", "textViewTitle \"Live\"");
            _host.Run("row copySelect_recycler 0 checkBoxFolder");

            _host.See("tap copySelect_startCopy", "Target \"/Music_SSD/Live\"");
            var screen = _host.Show();
            Assert.Contains("Copying on the player", screen);
            Assert.Contains("Target \"/Music_SSD/Live\"", screen);
            // Matches counts the Completed summaries on each poll, and the wait ends when there
            // are two.
            Assert.True(_host.WaitFor(s => Regex.Matches(s, "Summary \"Completed\"").Count == 2), _host.Show());
        }

        [Fact]
        public void AcsLinksAUnitInItsLanguageReconnectsAndRemovesIt()
        {
            using var unit = TestApp.StartPlayer("Vault", "ACS", "127.0.0.3");
            OpenSettings();
            _host.Run("pref settings_talvora_basic");
            // The player's language is first set to item 5, so linking the ACS meets a language
            // mismatch.
            _host.Run("pref language");
            _host.Run("dialog item 5");
            _host.Run("back");

            _host.Run("pref settings_acs");
            _host.See("pref select_acs", "item 0: Vault");
            _host.See("dialog item 0", "The player language (Deutsch) differs from the ACS language (English).");
            // Picking the first option warns that the player restarts; after confirming, the ACS
            // is listed as connected with its address.
            _host.See("row LinearLayout 0", "Talvora Den restarts when this is done.");
            _host.See("dialog positive", "Talvora Den needs to restart.");
            Assert.True(_host.WaitFor("pref connected_acs \"Vault\" 127.0.0.3"), _host.Show());
            _host.Run("dialog positive");

            // Tapping the connected ACS shows a Done dialog; disconnecting asks first, and the
            // entry then reads Not connected.
            _host.Run("pref connected_acs");
            _host.See("dialog positive", "-- dialog: Done");
            _host.Run("dialog positive");
            _host.See("pref disconnect_acs", "Talvora Den stops using Vault as its storage.");
            _host.See("dialog positive", "The ACS was disconnected from Talvora Den.");
            Assert.Contains("pref connected_acs \"Not connected\"", _host.Show());
            _host.Run("dialog positive");

            // The player's language went to the unit.
            _host.Run("back");
            _host.See("pref settings_talvora_basic", "pref language \"Language\" Deutsch");
            // Reads the unit's own basic information through a separate phone object; its
            // DefaultEncoding carries the language name.
            var unitInfo = new TalvoraBasicInfo(TestPlayer.Phone(unit));
            unitInfo.LoadInformation().Wait();
            Assert.Equal("Deutsch", unitInfo.DefaultEncoding);
        }

        [Fact]
        public void CloneRefusesTheSamePlayerTwiceAndCopiesTheSourceOntoTheTarget()
        {
            // A song is removed from the first player so that the two libraries differ in size,
            // which lets the final wait tell when the clone has copied everything.
            _device.Songs.RemoveAt(0);
            OpenSettings();
            _host.Run("pref settings_clone");
            // Pick opens a slot's picker, waits until both players are listed, picks a row and
            // checks the name shown in that slot.
            void Pick(string slot, int row, string name)
            {
                _host.See($"tap settings_clone_{slot}", "item 1: Talvora Hall");
                _host.See($"dialog item {row}", $"settings_clone_{slot}_name \"{name}\"");
            }
            Pick("source", 0, "Talvora Den");
            Pick("target", 0, "Talvora Den");
            // The same player in both slots is refused.
            _host.See("tap settings_clone_start", "Cannot clone same talvoras.");
            _host.Run("dialog negative");

            Pick("target", 1, "Talvora Hall");
            _host.See("tap settings_clone_start", "Everything on Talvora Hall is replaced.");
            Assert.Contains("[positive: Yes] [negative: Cancel]", _host.Show());
            // Cloning onto the second player needs this phone registered with it, using the
            // passcode that player shows.
            _host.See("dialog positive", "Register this phone with Talvora Hall");
            _host.Run("type EditText " + _other.ShownPasscode);
            _host.Run("dialog positive");
            // The clone is done when the target holds as many songs as the source.
            Assert.True(_host.WaitFor(_ => _other.Songs.Count == _device.Songs.Count), _host.Show());
        }

        [Fact]
        public void NetworkStorageListsTheServersShowsSharedFoldersAndRemovesOneAfterAsking()
        {
            OpenSettings();
            _host.See("pref settings_nas", "  title \"Network storage\"");
            // The page lists the servers as they load, so the test waits for the second one before
            // checking both rows; \s+ spans the line breaks between a row's fields.
            Assert.True(_host.WaitFor("textViewName \"Archive\""), _host.Show());
            var screen = _host.Show();
            Assert.Matches("row 0\\s+TextView textViewName \"Studio\"\\s+TextView textViewProtocol \"SMB\"\\s+TextView textViewIPAddress \"192.168.1.20\"", screen);
            // The second row carries a warning image ahead of its name.
            Assert.Matches("row 1\\s+ImageView imageViewWarning .*\\s+TextView textViewName \"Archive\"\\s+TextView textViewProtocol \"NFS\"", screen);

            // Opening the first server lists its shared folders.
            _host.See("row settings_nas_recycler 0", "textViewFolder \"Vinyl Rips\"");
            _host.Run("back");

            // The remove icon asks first; after confirming, the server leaves the list and stays
            // gone when the page is reopened.
            _host.See("row settings_nas_recycler 1 imageViewNASRemove", "Talvora Den stops using Archive.");
            _host.Run("dialog positive");
            Assert.True(_host.WaitFor(s => !s.Contains("Archive")), _host.Show());
            _host.Run("back");
            _host.See("pref settings_nas", "textViewName \"Studio\"");
            Assert.DoesNotContain("Archive", _host.Show());
        }

        [Fact]
        public void PagesWithoutContentOpenUnderTheirTitles()
        {
            OpenSettings();
            foreach (var page in new[] { "settings_file", "settings_mqa", "settings_amoled", "settings_upgrade", "settings_general", "settings_help" })
            {
                // Reads each entry's title from the settings list with a capture group, then
                // checks that the page opens under that same title.
                var title = Regex.Match(_host.Show(), $"pref {page} \"([^\"]+)\"").Groups[1].Value;
                _host.See("pref " + page, $"  title \"{title}\"");
                _host.Run("back");
            }
        }

        [Fact]
        public void ALongPressInThePickerHandsTheMailAppTheSupportEmail()
        {
            _app.Start();
            Assert.True(_host.WaitFor("item 1: Talvora Hall"), _host.Show());
            // Without pairing, the picker stays open; a long press on the second player offers to
            // send its information, and confirming hands a mailto SENDTO intent to the mail app.
            _host.See("dialog longitem 1", "Send the information of this player to support?");
            _host.See("dialog positive", "intent: android.intent.action.SENDTO mailto:");
            _host.Run("dialog negative");
        }

        [Fact]
        public void EndOfSupportNoticeShowsOnA32BitPhoneUntilTicked()
        {
            // The app starts as if on a 32-bit phone, which shows the end-of-support notice.
            _app.Start(is64Bit: false);
            Assert.True(_host.WaitFor("This phone is no longer supported."), _host.Show());
            _host.Run("dialog negative");
            // Ticking the box and confirming stops the notice from showing again.
            _host.Run("tap checkbox");
            _host.Run("dialog positive");
            // After a restart and a fresh start, the picker shows without the notice, so the tick
            // is kept between launches.
            _app.Restart();
            Assert.True(_host.WaitFor("item 1: Talvora"), _host.Show());
            Assert.DoesNotContain("no longer supported", _host.Show());
            _host.Run("dialog negative");
            _app.Start();
            Assert.True(_host.WaitFor("item 1: Talvora"), _host.Show());
            Assert.DoesNotContain("no longer supported", _host.Show());
            _host.Run("dialog negative");
        }
    }
}

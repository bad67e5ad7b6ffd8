/*
 * Drives the Android app inside AppHost through its start: finding a player and pairing with its
 * passcode, reconnecting after a restart, entering an address by hand, the waiting dialog, and
 * starting without Wi-Fi. Each test has its own TestApp, which supplies both the Host that takes
 * text commands and returns the screen, and the Player device the app talks to. Dispose releases
 * that TestApp after every fact. Because the class is in the Network collection, xUnit runs it one
 * test at a time with the other classes in that collection.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using AndroidHost;
using Talvora.Core.Abstractions;
using TalvoraDevice;
using Xunit;

namespace Conductor.Tests
{
    /// <summary>The app in the host: it starts, finds a player, pairs and connects, as a user drives it.</summary>
    [Collection(Network.Name)]
    public sealed class AppStartTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each fact, so every test starts from a
        /// TestApp of its own.
        /// </summary>
        private readonly TestApp _app = new TestApp();
        private AppHost _host => _app.Host;
        private Player _device => _app.Device;

        public void Dispose() => _app.Dispose();

        [Fact]
        public void StartListsThePlayerFoundAndPairsWithItsPasscode()
        {
            _app.Start();
            Assert.True(_host.WaitFor("item 0: Talvora Den"));

            _host.Run("dialog item 0");
            Assert.True(_host.WaitFor("Register this phone with Talvora Den"));
            // A wrong passcode of six zeros is refused. Confirming gives "Registration failed",
            // and confirming that message brings the registration prompt back for another try.
            _host.Run("type EditText 000000");
            Assert.Contains("Registration failed", _host.Run("dialog positive"));
            _host.Run("dialog positive");
            Assert.True(_host.WaitFor("Register this phone with Talvora Den"));

            // Only the passcode the device shows is accepted, and the test ends once the library
            // has come up.
            _host.Run("type EditText " + _device.ShownPasscode);
            _host.Run("dialog positive");
            _app.WaitForLibrary();
        }

        [Fact]
        public void StartAgainConnectsToTheLastPlayerOfThisWifi()
        {
            // Connect pairs the app first, so after Restart the app goes straight to the library
            // without showing the player picker.
            _app.Connect();
            _app.Restart();
            Assert.DoesNotContain("Select a player", _host.Show());
            _app.WaitForLibrary();

            // A switch to another player, with the library page made, shows that player's library.
            using var attic = TestApp.StartPlayer("Talvora Attic", "W20", "127.0.0.2");
            _host.Run("tap ic_settings");
            _host.Run("pref settings_talvora");
            _app.Pair(1, attic);
            Assert.True(_host.WaitFor("Talvora Attic (127.0.0.2)"), _host.Show());
            // WaitFor returns false when the text never appears in the time it is given, so no
            // "crash:" line may show after the switch.
            Assert.False(_host.WaitFor("crash:", 3000), _host.Show());
            _host.Run("tap ic_browser");
            _app.WaitForLibrary();
        }

        [Fact]
        public void ManualAddressRefusesAShortOneAndConnectsToAFullOne()
        {
            _app.Start();
            _host.Run("dialog neutral");
            // "10.1" is too short to be an address. The first confirm shows the warning, and
            // confirming the warning leaves no dialog open.
            _host.Run("type EditText 10.1");
            Assert.Contains("Enter a valid IP address.", _host.Run("dialog positive"));
            Assert.DoesNotContain("-- dialog", _host.Run("dialog positive"));
            // The picker's task ends with what the manual entry came to.
            Task<bool> picked = null;
            // The picker is started here through the helper so that its task can be checked:
            // entering the short address and confirming twice must end it with false.
            Host.Invoke(() => picked = TalvoraHelper.ConnectToLastConnectedTalvoraAsync(MainActivity.Instance));
            _host.Run("dialog neutral");
            _host.Run("type EditText 10.1");
            _host.Run("dialog positive");
            _host.Run("dialog positive");
            // Wait(5000) is true only when the task finished within 5000 ms, and && reads Result
            // only in that case.
            Assert.True(picked.Wait(5000) && !picked.Result);

            _host.Run("tap ic_settings");
            Assert.Contains("Select a player", _host.Run("pref settings_talvora"));
            _host.Run("dialog neutral");
            _host.Run("type EditText 127.0.0.1");
            _host.Run("dialog positive");
            // A full address opens the registration prompt named by that address. Once paired, the
            // setting shows the player's name rather than the address.
            Assert.True(_host.WaitFor("Register this phone with 127.0.0.1"));
            _host.Run("type EditText " + _device.ShownPasscode);
            _host.Run("dialog positive");
            Assert.True(_host.WaitFor("pref settings_talvora \"Player\" Talvora Den"), _host.Show());
        }

        [Fact]
        public void TheWaitingDialogGoesAndTheCoreLearnsWhenItsTaskFails()
        {
            _app.Start();
            // The task given has already failed with an IOException. The wrapping task fails too,
            // so Wait throws an AggregateException, and the "Please wait" dialog must be gone.
            var waited = Abstraction.RunWithWaitingDialog(Task.FromException(new IOException("The player went away.")));
            Assert.Throws<AggregateException>(() => waited.Wait(5000));
            Assert.DoesNotContain("Please wait", _host.Run("screen"));
        }

        [Fact]
        public void WithoutWifiTheAppSaysSoAndLooksForNoPlayer()
        {
            // With Wi-Fi off the app shows its notice and never opens the player picker.
            _app.Start(wifiOn: false);
            var screen = _host.Show();
            Assert.Contains("No Wi-Fi connection", screen);
            Assert.DoesNotContain("Select a player", screen);
        }
    }
}

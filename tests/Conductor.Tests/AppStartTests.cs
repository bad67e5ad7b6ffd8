using System;
using System.IO;
using System.Text.RegularExpressions;
using Android.App;
using AndroidHost;
using TalvoraDevice;
using Xunit;

namespace Conductor.Tests
{
    /// <summary>The app in the host: it starts, finds a player, pairs and connects, as a user drives it.</summary>
    [Collection(Network.Name)]
    public sealed class AppStartTests : IDisposable
    {
        private readonly Player _device;
        private AppHost _host;

        public AppStartTests()
        {
            // The app asks found and typed-in players alike at the ports 12019 and 80.
            var options = Network.Player("Talvora Den", "W20SE", "127.0.0.1");
            options.HttpPort = 80;
            _device = new Player(options).Start();
        }

        /// <summary>Starts the app on that Wi-Fi, with its data in the folder (a new one by default); gives the folder.</summary>
        private string Start(string ssid, string folder = null, bool wifiOn = true)
        {
            folder ??= Path.Combine(Path.GetTempPath(), "conductor-app-" + Guid.NewGuid().ToString("N"));
            _host = new AppHost(new HostSettings { Ssid = ssid, FilesDir = folder, WifiOn = wifiOn });
            _host.Start();
            return folder;
        }

        public void Dispose()
        {
            _host?.Stop();
            TalvoraHelper.DisconnectAsync().Wait();
            _device.Dispose();
        }

        /// <summary>The browser's title counts the library's entries of the view shown (albums, artists, ...).</summary>
        private void AssertLibraryShown()
        {
            Assert.True(_host.WaitFor(screen => Regex.IsMatch(screen, "toolbarTitle \"[1-9][0-9]* ")), _host.Show());
        }

        [Fact]
        public void StartListsThePlayerFoundAndPairsWithItsPasscode()
        {
            Start("Den Wifi");
            Assert.True(_host.WaitFor("item 0: Talvora Den"));

            _host.Run("dialog item 0");
            Assert.True(_host.WaitFor("Register this phone with Talvora Den"));
            _host.Run("type EditText 000000");
            Assert.Contains("Registration failed", _host.Run("dialog positive"));
            _host.Run("dialog positive");
            Assert.True(_host.WaitFor("Register this phone with Talvora Den"));

            _host.Run("type EditText " + _device.ShownPasscode);
            _host.Run("dialog positive");
            AssertLibraryShown();
        }

        [Fact]
        public void StartAgainConnectsToTheLastPlayerOfThisWifi()
        {
            var folder = Start("Again Wifi");
            Assert.True(_host.WaitFor("item 0: Talvora Den"));
            _host.Run("dialog item 0");
            Assert.True(_host.WaitFor("Register this phone"));
            _host.Run("type EditText " + _device.ShownPasscode);
            _host.Run("dialog positive");
            AssertLibraryShown();
            _host.Stop();

            Start("Again Wifi", folder);
            Assert.DoesNotContain("Select a player", _host.Show());
            AssertLibraryShown();
        }

        [Fact]
        public void ManualAddressRefusesAShortOneAndConnectsToAFullOne()
        {
            Start("Manual Wifi");
            _host.Run("dialog neutral");
            _host.Run("type EditText 10.1");
            Assert.Contains("Enter a valid IP address.", _host.Run("dialog positive"));
            Assert.DoesNotContain("-- dialog", _host.Run("dialog positive"));

            _host.Run("tap ic_settings");
            Assert.Contains("Select a player", _host.Run("pref settings_talvora"));
            _host.Run("dialog neutral");
            _host.Run("type EditText 127.0.0.1");
            _host.Run("dialog positive");
            Assert.True(_host.WaitFor("Register this phone with 127.0.0.1"));
            _host.Run("type EditText " + _device.ShownPasscode);
            _host.Run("dialog positive");
            Assert.True(_host.WaitFor("pref settings_talvora \"Player\" Talvora Den"), _host.Show());
        }

        [Fact]
        public void WithoutWifiTheAppSaysSoAndLooksForNoPlayer()
        {
            Start("Home", wifiOn: false);
            var screen = _host.Show();
            Assert.Contains("No Wi-Fi connection", screen);
            Assert.DoesNotContain("Select a player", screen);
        }
    }
}

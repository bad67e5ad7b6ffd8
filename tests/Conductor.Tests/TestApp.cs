using System;
using System.IO;
using System.Text.RegularExpressions;
using Android.App;
using AndroidHost;
using Talvora.Core;
using Talvora.Core.Data.Services;
using Talvora.Core.Setting;
using TalvoraDevice;
using Xunit;

namespace Conductor.Tests
{
    /// <summary>
    /// The app tests' set-up: the player stand-in "Talvora Den", and the app in the host, started
    /// as a new install on a Wi-Fi of its own (on a Wi-Fi it knows, the app would connect at once
    /// to the last test's player).
    /// </summary>
    internal sealed class TestApp : IDisposable
    {
        private HostSettings _settings;

        /// <summary>Starts the player, with these streaming accounts logged in (SERVICE:USER:PASSWORD).</summary>
        public TestApp(string model = "W20SE", params string[] logins)
        {
            Device = StartPlayer("Talvora Den", model, "127.0.0.1", logins);
        }

        public Player Device { get; }
        public AppHost Host { get; private set; }

        /// <summary>A player stand-in at the ports the app asks a player at (12019 and 80).</summary>
        public static Player StartPlayer(string name, string model, string address, params string[] logins)
        {
            var options = Network.Player(name, model, address);
            options.HttpPort = 80;
            options.Logins.AddRange(logins);
            return new Player(options).Start();
        }

        /// <summary>Starts the app as a new install: a new Wi-Fi and a new files folder.</summary>
        public AppHost Start(bool wifiOn = true, bool is64Bit = true)
        {
            var id = Guid.NewGuid().ToString("N");
            _settings = new HostSettings { Ssid = "Wifi " + id, FilesDir = Path.Combine(Path.GetTempPath(), "conductor-app-" + id), WifiOn = wifiOn, Is64Bit = is64Bit };
            return Restart();
        }

        /// <summary>Ends the app and starts it again, on the same Wi-Fi with the same files folder.</summary>
        public AppHost Restart()
        {
            Host?.Stop();
            Host = new AppHost(_settings);
            // The app's settings are one per process: a new start reads them from its files folder.
            UserSetting.Reload();
            Host.Start();
            return Host;
        }

        /// <summary>Picks the player at this row of the picker and types the passcode it shows.</summary>
        public void Pair(int row = 0, Player device = null)
        {
            Assert.True(Host.WaitFor($"item {row}: Talvora", 60000), Host.Show());
            Host.See($"dialog item {row}", "Register this phone");
            Host.Run("type EditText " + (device ?? Device).ShownPasscode);
            Host.Run("dialog positive");
        }

        /// <summary>Waits for the library: the browser's title counts the entries of the view shown.</summary>
        public void WaitForLibrary() => Assert.True(Host.WaitFor(screen => Regex.IsMatch(screen, "toolbarTitle \"[1-9][0-9]* ")), Host.Show());

        /// <summary>Starts the app as a new install, pairs it with the player and waits for the library.</summary>
        public AppHost Connect()
        {
            Start();
            Pair();
            WaitForLibrary();
            return Host;
        }

        public void Dispose()
        {
            Host?.Stop();
            TalvoraHelper.DisconnectAsync().Wait();
            // The service browsed is kept in a static, which a new app process would start without.
            ServiceManager.it.SelectService(ContentType.Local);
            Device.Dispose();
        }
    }
}

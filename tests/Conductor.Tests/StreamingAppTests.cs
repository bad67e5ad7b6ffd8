using System;
using System.IO;
using System.Text.RegularExpressions;
using Android.App;
using AndroidHost;
using TalvoraDevice;
using Xunit;

namespace Conductor.Tests
{
    /// <summary>The app's streaming services in the host, as a user drives them.</summary>
    [Collection(Network.Name)]
    public sealed class StreamingAppTests : IDisposable
    {
        private readonly Player _device;
        private readonly AppHost _host;

        public StreamingAppTests()
        {
            var options = Network.Player("Talvora Den", "W20SE", "127.0.0.1");
            options.HttpPort = 80;
            _device = new Player(options).Start();
            var folder = Path.Combine(Path.GetTempPath(), "conductor-app-" + Guid.NewGuid().ToString("N"));
            _host = new AppHost(new HostSettings { Ssid = "Streaming Wifi", FilesDir = folder });
            _host.Start();
            Assert.True(_host.WaitFor("item 0: Talvora Den"));
            _host.Run("dialog item 0");
            Assert.True(_host.WaitFor("Register this phone with Talvora Den"));
            _host.Run("type EditText " + _device.ShownPasscode);
            _host.Run("dialog positive");
            Assert.True(_host.WaitFor(screen => Regex.IsMatch(screen, "toolbarTitle \"[1-9][0-9]* ")), _host.Show());
        }

        public void Dispose()
        {
            _host.Stop();
            TalvoraHelper.DisconnectAsync().Wait();
            _device.Dispose();
        }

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
            Assert.Contains("pref Qobuz \"Qobuz\" Not logged in", _host.Run("pref settings_streaming"));

            Assert.Contains("Wrong account or password.", LogIn("anna", "wrong"));
            Assert.Contains("pref Qobuz \"Qobuz\" Not logged in", _host.Run("dialog positive"));

            LogIn("anna", "sonata-42");
            Assert.True(_host.WaitFor("pref Qobuz \"Qobuz\" Logged in"), _host.Show());

            Assert.Contains("Log out of Qobuz?", _host.Run("pref Qobuz"));
            _host.Run("dialog positive");
            Assert.True(_host.WaitFor("pref Qobuz \"Qobuz\" Not logged in"), _host.Show());
        }
    }
}

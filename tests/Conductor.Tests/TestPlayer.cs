using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Talvora.Core;
using Talvora.Core.Abstractions;
using Talvora.Core.Player;
using Talvora.Core.Utility;
using TalvoraDevice;
using Xunit;

namespace Conductor.Tests
{
    /// <summary>A player stand-in started in this process, and the phone paired with it and connected.</summary>
    public sealed class TestPlayer : IDisposable
    {
        public const string Ssid = "TestWifi";

        /// <summary>The phone's data folder, for every test, is a new temporary one.</summary>
        [ModuleInitializer]
        internal static void UseTemporaryDataFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "conductor-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            FileSystemUtility.GetDataFolderPath = () => folder;
        }

        private TestPlayer(Player device, ITalvora talvora)
        {
            Device = device;
            Talvora = talvora;
        }

        public Player Device { get; }
        public ITalvora Talvora { get; }

        /// <summary>Starts a player stand-in.</summary>
        public static Player Start(string name = "Talvora Test", string model = "W20", string address = "127.0.0.1") =>
            new Player(Network.Player(name, model, address, Network.NextPort())).Start();

        /// <summary>The phone as the app makes it for a player entered by address.</summary>
        public static ITalvora Phone(Player device) =>
            TalvoraFactory.CreateManually(null, device.Options.Address.ToString(), device.Options.Port, device.Options.HttpPort);

        /// <summary>Starts a player, pairs the phone with the passcode it shows, and connects.</summary>
        public static async Task<TestPlayer> ConnectAsync(string name = "Talvora Test", string model = "W20", string address = "127.0.0.1")
        {
            var device = Start(name, model, address);
            var talvora = Phone(device);
            var info = await RegisterHelper.GetPasscodeAsync(talvora);
            if (!info.IsRegistered)
                await RegisterHelper.RegisterAsync(talvora, info.Passcode, device.ShownPasscode);
            Assert.True(await talvora.ConnectAsync(Ssid));
            return new TestPlayer(device, talvora);
        }

        public void Dispose()
        {
            Talvora.DisconnectAsync().Wait();
            Device.Dispose();
        }
    }
}

/*
 * Checks that TalvoraBrowser finds local test players by discovery and by name. The first test
 * waits for found and lost events for one named player, then resolves that name again after
 * discovery has stopped; the second resolves a player by name and connects to it through
 * TalvoraFactory. Both use TalvoraBrowser.Current, so the handlers filter by name and are detached
 * in finally.
 */
using System;
using System.Threading.Tasks;
using Talvora.Core;
using Talvora.Core.Abstractions;
using Talvora.Core.Player;
using TalvoraDevice;
using Xunit;

namespace Conductor.Tests
{
    [Collection(Network.Name)]
    public class TalvoraBrowserTests
    {
        /// <summary>
        /// Upper bound for each awaited event; WaitAsync throws TimeoutException when it runs out.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        [Fact]
        public async Task APlayerIsFoundByDiscoveryAndLostWhenItStops()
        {
            var device = TestPlayer.Start("Talvora Kitchen", "A100");
            var found = new TaskCompletionSource<TalvoraInfo>();
            var lost = new TaskCompletionSource<TalvoraInfo>();
            // Only the player started by this test completes the tasks, so other players on the
            // test network are ignored.
            EventHandler<TalvoraInfo> onFound = (sender, e) => { if (e.Name == "Talvora Kitchen") found.TrySetResult(e); };
            EventHandler<TalvoraInfo> onLost = (sender, e) => { if (e.Name == "Talvora Kitchen") lost.TrySetResult(e); };
            var browser = TalvoraBrowser.Current;
            browser.TalvoraFound += onFound;
            browser.TalvoraLost += onLost;
            try
            {
                browser.StartDiscovery();

                var info = await found.Task.WaitAsync(Wait);
                Assert.Equal("127.0.0.1", info.IPAddress);
                Assert.Equal(Model.A100, info.Model);
                Assert.Equal("v3.01.011", info.SoftwareVersion);
                // Stopping the device should make the browser raise TalvoraLost for it.
                device.Dispose();
                await lost.Task.WaitAsync(Wait);
            }
            finally
            {
                browser.TalvoraFound -= onFound;
                browser.TalvoraLost -= onLost;
                browser.StopDiscovery();
                // Disposed again here so the device stops even when an assertion or timeout ends
                // the try block early.
                device.Dispose();
            }
            // Waits for the discovery round still running, and finds the player gone.
            Assert.Null(await TalvoraBrowser.ResolveAutomaticallyAsync(browser, "Talvora Kitchen"));
        }

        [Fact]
        public async Task APlayerResolvedByNameAnswersAtItsAddress()
        {
            // Starts a player of another model at its own loopback address, so the check below can
            // tell it came from the resolved player.
            using var device = new Player(Network.Player("Talvora Den", "W20SE", "127.0.0.2")).Start();

            var endPoint = await TalvoraBrowser.ResolveAutomaticallyAsync(TalvoraBrowser.Current, "Talvora Den");
            var talvora = TalvoraFactory.Create(endPoint);
            // Information is loaded before disconnecting; the address and model are then read
            // after the disconnect.
            await talvora.LoadInformationAsync();
            await talvora.DisconnectAsync();

            Assert.Equal("127.0.0.2", talvora.ConnectionInfo.IPV4Address);
            Assert.Equal(Model.W20SE, talvora.Model);
        }
    }
}

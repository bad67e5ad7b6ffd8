/*
 * Pairing tests against a simulated player that each test starts and disposes. The phone object
 * first reads the player's passcode state, then registers with a passcode, and only after that
 * connects. Connecting is refused until registration has been accepted, so every test calls these
 * in that order. The Network collection makes xUnit run these tests one after another with the
 * other network tests.
 */
using System;
using System.Threading.Tasks;
using Talvora.Core.Abstractions;
using Talvora.Core.Player;
using Xunit;

namespace Conductor.Tests
{
    [Collection(Network.Name)]
    public class PairingTests
    {
        [Fact]
        public async Task PairedWithTheRightPasscodeThePhoneConnects()
        {
            using var device = TestPlayer.Start("Talvora Den", "A100");
            var talvora = TestPlayer.Phone(device);

            var info = await RegisterHelper.GetPasscodeAsync(talvora);
            Assert.False(info.IsRegistered);
            // Before registering, ConnectAsync returns false rather than throwing.
            Assert.False(await talvora.ConnectAsync(TestPlayer.Ssid));
            // The passcode read from the player is passed both as the one shown and as the one
            // typed, so the two match and registration succeeds.
            await RegisterHelper.RegisterAsync(talvora, info.Passcode, info.Passcode);

            Assert.True((await RegisterHelper.GetPasscodeAsync(talvora)).IsRegistered);
            Assert.True(await talvora.ConnectAsync(TestPlayer.Ssid));
            Assert.True(talvora.IsConnected());
            Assert.Equal("Talvora Den", talvora.Name);
            Assert.Equal(Model.A100, talvora.Model);
            await talvora.DisconnectAsync();
        }

        [Fact]
        public async Task AWrongPasscodeDoesNotRegister()
        {
            using var device = TestPlayer.Start();
            var talvora = TestPlayer.Phone(device);
            var info = await RegisterHelper.GetPasscodeAsync(talvora);
            // Picks a six-digit code that is sure to differ from the real one: if the player shows
            // "000000", the test sends "000001".
            var wrong = info.Passcode == "000000" ? "000001" : "000000";

            // A mismatched passcode makes RegisterAsync throw, and the player stays unregistered.
            await Assert.ThrowsAsync<TalvoraRequestException>(() => RegisterHelper.RegisterAsync(talvora, info.Passcode, wrong));

            Assert.False((await RegisterHelper.GetPasscodeAsync(talvora)).IsRegistered);
            Assert.False(await talvora.ConnectAsync(TestPlayer.Ssid));
        }

        [Fact]
        public async Task AnAddressWhereNoPlayerAnswersIsNotATalvora()
        {
            // Targets the loopback address on a fresh port where no player listens, so the
            // passcode request gets no player's answer.
            var talvora = Talvora.Core.TalvoraFactory.CreateManually(null, "127.0.0.1", Network.NextPort(), 80);

            var info = await RegisterHelper.GetPasscodeAsync(talvora);

            // GetPasscodeAsync reports the missing player with the NotTalvora sentinel in Passcode
            // instead of throwing.
            Assert.Equal(TalvoraPassCodeInfo.NotTalvora, info.Passcode);
        }

        [Fact]
        public async Task DisconnectedIsRaisedWhenThePlayerStops()
        {
            var player = await TestPlayer.ConnectAsync();
            // TrySetResult keeps a second Disconnected raise from throwing after the first has
            // completed the task.
            var disconnected = new TaskCompletionSource<object>();
            player.Talvora.Disconnected += (sender, e) => disconnected.TrySetResult(sender);

            player.Device.Dispose();

            // WaitAsync fails the test after five seconds, and the event's sender must be the very
            // phone object that was subscribed.
            Assert.Same(player.Talvora, await disconnected.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.False(player.Talvora.IsConnected());
        }
    }
}

using System.Threading.Tasks;
using Talvora.Core.Player;
using Xunit;

namespace Conductor.Tests
{
    [Collection(Network.Name)]
    public class VolumeTests
    {
        [Fact]
        public async Task VolumeGoesUpAndDownAndAStepUnmutes()
        {
            using var player = await TestPlayer.ConnectAsync(model: "A10");
            var volume = player.Talvora.VolumeController;
            Assert.Equal(VolumeControllerCapability.UpDown | VolumeControllerCapability.Mute | VolumeControllerCapability.Input, volume.Capability);

            await volume.VolumeUpAsync();
            await volume.VolumeUpAsync();
            await volume.VolumeDownAsync();
            Assert.Equal("41", volume.CurrentVolume);
            await volume.ToggleMute();
            Assert.True(volume.IsMuted);
            await volume.VolumeDownAsync();
            Assert.False(volume.IsMuted);
            Assert.Equal("40", volume.CurrentVolume);
        }

        [Fact]
        public async Task OnlyAModelWithOutputsChoosesThemAndTheirPhase()
        {
            using var a100 = await TestPlayer.ConnectAsync(model: "A100");
            var volume = a100.Talvora.VolumeController;
            await volume.SelectOutput(VolumeOutput.Headphone);
            await volume.SetPhase(false);
            await volume.SelectInput(VolumeInput.DirectAnalog);
            Assert.Equal(("Headphone", false, "Direct Analog"), (volume.CurrentOutput, volume.IsPhasePlus, volume.CurrentSource));

            using var a10 = await TestPlayer.ConnectAsync(model: "A10");
            await Assert.ThrowsAsync<TalvoraRequestException>(() => a10.Talvora.VolumeController.SelectOutput(VolumeOutput.Headphone));
            using var w20 = await TestPlayer.ConnectAsync(model: "W20");
            Assert.Null(w20.Talvora.VolumeController);
        }
    }
}

/*
 * Checks how the volume controller depends on the model: an A100 can choose output, phase and
 * input; an A10 has a controller but its output request fails with TalvoraRequestException; a W20
 * has no controller at all.
 */
using System.Threading.Tasks;
using Talvora.Core.Player;
using Xunit;

namespace Conductor.Tests
{
    [Collection(Network.Name)]
    public class VolumeTests
    {
        [Fact]
        public async Task OnlyAModelWithOutputsChoosesThemAndTheirPhase()
        {
            using var a100 = await TestPlayer.ConnectAsync(model: "A100");
            var volume = a100.Talvora.VolumeController;
            await volume.SelectOutput(VolumeOutput.Headphone);
            await volume.SetPhase(false);
            await volume.SelectInput(VolumeInput.DirectAnalog);
            // Output and source are read back as display names, and IsPhasePlus is false after
            // SetPhase(false).
            Assert.Equal(("Headphone", false, "Direct Analog"), (volume.CurrentOutput, volume.IsPhasePlus, volume.CurrentSource));

            using var a10 = await TestPlayer.ConnectAsync(model: "A10");
            await Assert.ThrowsAsync<TalvoraRequestException>(() => a10.Talvora.VolumeController.SelectOutput(VolumeOutput.Headphone));
            using var w20 = await TestPlayer.ConnectAsync(model: "W20");
            Assert.Null(w20.Talvora.VolumeController);
        }
    }
}

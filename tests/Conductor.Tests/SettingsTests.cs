/*
 * Reads, changes and reads back advanced settings on two player models, each started as its own
 * simulated player. A fresh TalvoraAdvancedSettings is loaded after the changes, so the checks see
 * what the player stored rather than the first object's fields. A value out of range, or a setting
 * the model refuses, surfaces as TalvoraRequestException.
 */
using System;
using System.Threading.Tasks;
using Talvora.Core;
using Talvora.Core.Player;
using Talvora.Core.Player.DeviceControl;
using Xunit;

namespace Conductor.Tests
{
    [Collection(Network.Name)]
    public class SettingsTests
    {
        [Fact]
        public async Task AdvancedSettingsAreReadChangedAndReadBackPerModel()
        {
            using (var w20se = await TestPlayer.ConnectAsync("Talvora-W", "W20SE"))
            {
                var settings = new TalvoraAdvancedSettings(w20se.Talvora);
                await settings.LoadInformation();
                Assert.Equal(Model.W20SE, settings.TalvoraModel);
                Assert.Equal(2, settings.SamplingRateTime);

                await settings.SetSamplingRateTime(10);
                await settings.SetA20Upsample(A20Upsampling.ASRC_DSD256);
                // A sampling rate time of 0 is refused, while the 10 set before is kept.
                await Assert.ThrowsAsync<TalvoraRequestException>(() => settings.SetSamplingRateTime(0));

                var readBack = new TalvoraAdvancedSettings(w20se.Talvora);
                await readBack.LoadInformation();
                Assert.Equal(10, readBack.SamplingRateTime);
                Assert.Equal(A20Upsampling.ASRC_DSD256, readBack.A20Upsampling);
                // The W20SE reports its native DSD capability for a USB DAC without the test
                // setting it.
                Assert.Equal(NativeDsdCapability.DSD512, readBack.NativeDsdCapabilityForUsbDac);
            }

            // The using declaration keeps the A20 player running until the method ends; the W20SE
            // player was already disposed at the end of its block.
            using var a20 = await TestPlayer.ConnectAsync("Talvora-A", "A20");
            var a = new TalvoraAdvancedSettings(a20.Talvora);
            await a.LoadInformation();
            Assert.Equal(Model.A20, a.TalvoraModel);

            await a.SetLastVolume(30);
            // AnalogFilter is a flags value, and both flags set here are read back together.
            await a.SetAnalogFilter(AnalogFilter.Slow | AnalogFilter.HeavyLoad);
            // The A20 refuses dual wire, so UserSetDualWire still reads false afterwards.
            await Assert.ThrowsAsync<TalvoraRequestException>(() => a.SetDualWire(true));

            var aBack = new TalvoraAdvancedSettings(a20.Talvora);
            await aBack.LoadInformation();
            Assert.Equal(A10Volume.Volume30, aBack.A10Volume);
            Assert.Equal(AnalogFilter.Slow | AnalogFilter.HeavyLoad, aBack.AnalogFilter);
            Assert.False(aBack.UserSetDualWire);
        }
    }
}

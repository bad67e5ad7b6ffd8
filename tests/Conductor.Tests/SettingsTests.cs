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
                await Assert.ThrowsAsync<TalvoraRequestException>(() => settings.SetSamplingRateTime(0));

                var readBack = new TalvoraAdvancedSettings(w20se.Talvora);
                await readBack.LoadInformation();
                Assert.Equal(10, readBack.SamplingRateTime);
                Assert.Equal(A20Upsampling.ASRC_DSD256, readBack.A20Upsampling);
                Assert.Equal(NativeDsdCapability.DSD512, readBack.NativeDsdCapabilityForUsbDac);
            }

            using var a20 = await TestPlayer.ConnectAsync("Talvora-A", "A20");
            var a = new TalvoraAdvancedSettings(a20.Talvora);
            await a.LoadInformation();
            Assert.Equal(Model.A20, a.TalvoraModel);

            await a.SetLastVolume(30);
            await a.SetAnalogFilter(AnalogFilter.Slow | AnalogFilter.HeavyLoad);
            await Assert.ThrowsAsync<TalvoraRequestException>(() => a.SetDualWire(true));

            var aBack = new TalvoraAdvancedSettings(a20.Talvora);
            await aBack.LoadInformation();
            Assert.Equal(A10Volume.Volume30, aBack.A10Volume);
            Assert.Equal(AnalogFilter.Slow | AnalogFilter.HeavyLoad, aBack.AnalogFilter);
            Assert.False(aBack.UserSetDualWire);
        }

        [Fact]
        public async Task Dsd512NeedsDualWireAndFallsBackWithoutIt()
        {
            using var player = await TestPlayer.ConnectAsync("Talvora-W", "W20SE");
            var settings = new TalvoraAdvancedSettings(player.Talvora);
            await settings.LoadInformation();

            await Assert.ThrowsAsync<TalvoraRequestException>(() => settings.SetDsdToPcmAsync(true, D2PFreq.DSD512, D2PFilter.Off, D2PGain.Gain0dB));
            await settings.SetDualWire(true);
            await settings.SetDsdToPcmAsync(true, D2PFreq.DSD512, D2PFilter.Off, D2PGain.Gain0dB);
            Assert.Equal(D2PFreq.DSD512, settings.DsdToPcmSamplingRate);
            Assert.True(settings.WorkingDualWire);

            await settings.SetDualWire(false);
            Assert.Equal(D2PFreq.DSD256, settings.DsdToPcmSamplingRate);
        }

        [Fact]
        public async Task ResetFilterPutsTheFiltersBack()
        {
            using var player = await TestPlayer.ConnectAsync("Talvora-A", "A20");
            var settings = new TalvoraAdvancedSettings(player.Talvora);
            await settings.LoadInformation();
            var analog = settings.AnalogFilter;

            await settings.SetDigitalFilter(DigitalFilter.SuperSlow);
            await settings.SetAnalogFilter(AnalogFilter.Slow | AnalogFilter.HighSound);
            await settings.ResetFilter();

            Assert.Equal(analog, settings.AnalogFilter);
            Assert.Equal(DigitalFilter.SharpRollOff, settings.DigitalFilter);
        }

        [Fact]
        public async Task RenameAndLanguageChangeThePlayer()
        {
            using var player = await TestPlayer.ConnectAsync("Talvora-Den");
            var info = new TalvoraBasicInfo(player.Talvora);
            await info.LoadInformation();
            Assert.Equal("English", info.DefaultEncoding);
            Assert.Equal(player.Device.Options.Address.ToString(), info.Lan.IPAddress);
            Assert.False(info.WiFi.IsSet());

            await info.Rename(TestPlayer.Ssid, "Kitchen-2");
            await Assert.ThrowsAsync<TalvoraRequestException>(() => info.Rename(TestPlayer.Ssid, "Living room"));
            await info.SetLocale("de_DE");
            await info.SetTimeZone("2030-05-06 7:08:09 +00:00", "Asia/Seoul");
            await info.LoadInformation();

            Assert.Equal("Kitchen-2", player.Talvora.Name);
            Assert.Equal("Deutsch", info.DefaultEncoding);
            Assert.Equal("Asia/Seoul", info.TimeZone);
            Assert.InRange(info.Time, new DateTime(2030, 5, 6, 16, 8, 9), new DateTime(2030, 5, 6, 16, 9, 9));
        }

        [Fact]
        public async Task APlayerLinksToAnAcsUnitAndRemovesIt()
        {
            using var player = await TestPlayer.ConnectAsync("Talvora-Den");
            var acs = TestPlayer.Start("Talvora-ACS", "ACS", "127.0.0.2");
            var settings = new ACSSettings(player.Talvora);

            Assert.Equal(new[] { "Talvora-ACS" }, await settings.GetConnectableAcsNamesAsync());
            Assert.True(await settings.Connect("Talvora-ACS"));
            await settings.LoadInformation();
            Assert.True(settings.IsConnected);
            Assert.Equal("127.0.0.2", settings.Ip);

            acs.Dispose();
            await settings.LoadInformation();
            Assert.False(settings.IsConnected);
            Assert.Equal("Talvora-ACS", settings.Name);

            await settings.Disconnect();
            await settings.LoadInformation();
            Assert.Null(settings.Name);
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talvora.Core.Player;
using Talvora.Core.Player.DeviceControl;
using Talvora.Core.Utility.SmartCopier;
using Xunit;
using static Talvora.Core.Player.DeviceControl.TalvoraStorageInfo;

namespace Conductor.Tests
{
    [Collection(Network.Name)]
    public class StorageTests
    {
        private const long HddSystemSpace = 1073741824;
        private const long UsbSize = 82775000 + 75900000 + 33163000;

        [Fact]
        public async Task StorageIsReadFormattedAndFilledFromUsb()
        {
            using var player = await TestPlayer.ConnectAsync();
            var storage = new TalvoraStorageInfo(player.Talvora);
            await storage.LoadInformation();
            var hdd = storage.HDDs[0];
            Assert.Equal(USBStorageStatus.Available, storage.USBStatus);
            Assert.True(hdd.UsedSpace > HddSystemSpace);
            Assert.Equal(hdd.TotalSpace, hdd.UsedSpace + hdd.FreeSpace + hdd.ReservedSpace);

            await Assert.ThrowsAsync<TalvoraRequestException>(() => storage.StartFormat(storage.HDDs[1]));
            await storage.StartFormat(hdd);
            await storage.LoadInformation();
            Assert.Equal(HddSystemSpace, storage.HDDs[0].UsedSpace);

            await storage.CopyAllUSBToInternalStorage();
            await storage.LoadInformation();
            Assert.Equal(HddSystemSpace + UsbSize, storage.HDDs[0].UsedSpace);
            Assert.Contains(player.Device.Songs, s => s.Path == "/Music/USB/Jazz/Quiet Trio/Live at the Cellar/1-01 Opening.flac");
            Assert.Contains(player.Device.Albums, a => a.Title == "Live at the Cellar");
        }

        [Fact]
        public async Task ACloneCarriesTheLibraryAndSettingsToTheTarget()
        {
            using var source = await TestPlayer.ConnectAsync("Talvora-Den");
            using var target = await TestPlayer.ConnectAsync("Talvora-Loft", "W20SE");
            await new TalvoraStorageInfo(source.Talvora).CopyAllUSBToInternalStorage();
            await new TalvoraAdvancedSettings(source.Talvora).SetSamplingRateTime(5);
            await source.Talvora.Controller.AddToPlaylistAsync("Evening", new[] { source.Device.FindSong(4).Path });

            await new TalvoraClone(source.Talvora.ConnectionInfo, target.Talvora.ConnectionInfo).CloneAsync();

            Assert.Equal(source.Device.Songs.Select(s => s.Path), target.Device.Songs.Select(s => s.Path));
            Assert.Contains(target.Device.Albums, a => a.Title == "Live at the Cellar");
            await target.Talvora.Controller.LoadPlaylistNamesAsync();
            Assert.Equal(new[] { "Evening" }, target.Talvora.Controller.PlaylistNames);
            var settings = new TalvoraAdvancedSettings(target.Talvora);
            await settings.LoadInformation();
            Assert.Equal(5, settings.SamplingRateTime);
        }

        [Fact]
        public async Task ACloneOntoAPlayerThePhoneIsNotRegisteredWithIsRefused()
        {
            using var source = await TestPlayer.ConnectAsync("Talvora-Den");
            using var target = TestPlayer.Start("Talvora-Loft");

            await Assert.ThrowsAsync<TalvoraRequestException>(() =>
                new TalvoraClone(source.Talvora.ConnectionInfo, TestPlayer.Phone(target).ConnectionInfo).CloneAsync());
        }

        [Fact]
        public async Task ACopyJobGoesFromPendingToFinishedWithProgress()
        {
            using var player = await TestPlayer.ConnectAsync();
            var copier = new CopyClient(player.Talvora);
            await copier.StartCopyServer();
            Assert.Equal(CopyStatus.Idle, copier.Status);

            await copier.StartCopy(new[] { "/Music/Jazz/Mara Lindqvist/Blue Hours", "/Music/Jazz/Nobody" }, "/Music_SSD/Local");
            Assert.All(copier.Tasks, t => Assert.Equal(CopyStatus.Pending, t.Status));
            var progress = new List<byte>();
            while (copier.Status != CopyStatus.Idle)
            {
                await Task.Delay(100);
                await copier.UpdateProgress();
                if (copier.Progress?.ProgressForCopying is CopyingProgress copying)
                    progress.Add(copying.Progress);
            }

            Assert.Equal(new[] { CopyStatus.Finished, CopyStatus.Failed }, copier.Tasks.Select(t => t.Status));
            Assert.True(progress.Count > 2);
            Assert.Equal(progress.OrderBy(p => p), progress);
            Assert.Contains(player.Device.Songs, s => s.Path == "/Music_SSD/Local/Blue Hours/1-01 Blue Hour.flac");
        }
    }
}

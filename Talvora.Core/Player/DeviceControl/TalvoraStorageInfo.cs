using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talvora.Core.Player.DeviceControl
{
    /// <summary>The player's disks and the USB stick plugged into it.</summary>
    public class TalvoraStorageInfo : DeviceControlBase
    {
        public TalvoraStorageInfo(ITalvora talvora) : base(talvora)
        {
        }

        public enum USBStorageStatus
        {
            NoUSB,
            /// <summary>The USB port is taken by a RAID.</summary>
            RaidInUSE,
            UnableToRead,
            Available,
        }

        /// <summary>The disks, always in the same order.</summary>
        public IList<DiskInfo> HDDs { get; private set; }

        public USBStorageStatus USBStatus { get; private set; }

        public async Task LoadInformation()
        {
            var info = await RequestAsync("storage.info").ConfigureAwait(false);
            HDDs = info["disks"].ToObject<List<DiskInfo>>();
            USBStatus = info["usb"].ToObject<USBStorageStatus>();
        }

        /// <summary>Formats the disk: everything on it is deleted.</summary>
        public Task StartFormat(DiskInfo drive) => RequestAsync("storage.format", new { name = drive.Name });

        /// <summary>Copies the USB stick's music to the player's disk, which adds it to the library.</summary>
        public Task CopyAllUSBToInternalStorage() => RequestAsync("storage.copyUsb");
    }

    public class DiskInfo
    {
        public string Name { get; set; }
        public string Status { get; set; }

        /// <summary>Bytes.</summary>
        public long UsedSpace { get; set; }
        public long FreeSpace { get; set; }
        public long ReservedSpace { get; set; }
        public long TotalSpace { get; set; }

        public FormatInfo Format { get; set; }

        public class FormatInfo
        {
            /// <summary>Whether the player can format this disk.</summary>
            public bool Available { get; set; }
        }
    }
}

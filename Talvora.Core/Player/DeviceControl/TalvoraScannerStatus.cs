using System.Threading.Tasks;

namespace Talvora.Core.Player.DeviceControl
{
    /// <summary>The player's library scanner.</summary>
    public class TalvoraScannerStatus : DeviceControlBase
    {
        public TalvoraScannerStatus(ITalvora talvora) : base(talvora)
        {
        }

        /// <summary>Builds the library database again from the files on the player's disks.</summary>
        public Task CleanScanAsync() => RequestAsync("scanner.clean");
    }
}

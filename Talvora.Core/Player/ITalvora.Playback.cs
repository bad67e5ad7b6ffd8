using System.Threading.Tasks;

namespace Talvora.Core.Player
{
    public partial interface ITalvora
    {
        /// <summary>What the player plays, following it while connected.</summary>
        ITalvoraStatus Status { get; }
        IPlayerController Controller { get; }
        /// <summary>The player's volume, or null when it has none; set on connecting.</summary>
        IVolumeController VolumeController { get; }

        /// <summary>Asks the player again whether it has a volume (its output mode may have changed).</summary>
        Task CheckVolumeController();
    }
}

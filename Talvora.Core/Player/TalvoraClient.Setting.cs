namespace Talvora.Core.Player
{
    internal sealed partial class TalvoraClient
    {
        /// <summary>Whether connecting records this player in UserSetting for the Wi-Fi.</summary>
        internal bool Remember { get; init; } = true;
    }
}

namespace Talvora.Core.Player
{
    /// <summary>The player models; a player's discovery reply and its identity give the name.</summary>
    public enum Model
    {
        Unknown,
        DS,
        DS2018,
        DSJr,
        W20,
        W20SE,
        A10,
        A20,
        A100,
        /// <summary>A storage and server unit a player links to (ACSSettings).</summary>
        ACS,
    }
}

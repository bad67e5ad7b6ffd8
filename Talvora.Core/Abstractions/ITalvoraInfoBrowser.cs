using System;

namespace Talvora.Core.Abstractions
{
    /// <summary>Finds players on the local network while discovery runs.</summary>
    public interface ITalvoraInfoBrowser
    {
        /// <summary>A player answered; raised off the caller's thread, again for each round.</summary>
        event EventHandler<TalvoraInfo> TalvoraFound;
        /// <summary>A player found in the last round did not answer in this one.</summary>
        event EventHandler<TalvoraInfo> TalvoraLost;

        void StartDiscovery();
        void StopDiscovery();
    }
}

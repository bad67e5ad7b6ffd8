using System;

namespace Talvora.Core.Player
{
    public class TalvoraDisconnectedEventArgs : EventArgs
    {
        /// <summary>True when the app disconnected, false when the player went away.</summary>
        public bool ByUser { get; set; }
    }
}

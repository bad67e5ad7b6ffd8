using Talvora.Core.Player;

namespace Talvora.Core
{
    public static class TalvoraFactory
    {
        /// <summary>A player entered by its address; its name is read when it connects.</summary>
        public static ITalvora CreateManually(string name, string ipAddress, int port, int httpPort) =>
            new TalvoraClient(name, ipAddress, port, httpPort);
    }
}

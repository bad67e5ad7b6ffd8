using Talvora.Core.Player;

namespace Talvora.Core
{
    public static class TalvoraFactory
    {
        /// <summary>
        /// A player found on the network. With remember false (an ACS unit, a clone's source or
        /// target) connecting to it does not make it this phone's player in UserSetting.
        /// </summary>
        public static ITalvora Create(ITalvoraEndPoint endPoint, bool remember = true) =>
            new TalvoraClient(endPoint.Name, endPoint.ConnectionInfo.IPV4Address, endPoint.ConnectionInfo.Port, endPoint.ConnectionInfo.HttpPort) { Remember = remember };

        /// <summary>A player entered by its address; its name is read when it connects.</summary>
        public static ITalvora CreateManually(string name, string ipAddress, int port, int httpPort) =>
            new TalvoraClient(name, ipAddress, port, httpPort);
    }
}

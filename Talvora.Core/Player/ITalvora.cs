using System;
using System.Threading.Tasks;

namespace Talvora.Core.Player
{
    /// <summary>
    /// One player, as the app sees it. Each part of the core adds its members in a file of its own.
    /// </summary>
    public partial interface ITalvora
    {
        /// <summary>The player's name; null until known (a player entered by address).</summary>
        string Name { get; }
        ConnectionInfo ConnectionInfo { get; }
        Model Model { get; }
        Version SystemSoftwareVersion { get; }

        /// <summary>Connects a registered phone; false when the player can't be reached or refuses.</summary>
        Task<bool> ConnectAsync(string ssid);
        bool IsConnected();
        Task DisconnectAsync();
        /// <summary>Reads the player's identity (name, model, version) without connecting.</summary>
        Task LoadInformationAsync();

        /// <summary>The player ended the connection (it went away or turned off); sender is the player.</summary>
        event EventHandler Disconnected;
    }

    public class ConnectionInfo
    {
        public ConnectionInfo(string ipv4Address, int port, int httpPort)
        {
            IPV4Address = ipv4Address;
            Port = port;
            HttpPort = httpPort;
        }

        public string IPV4Address { get; }
        public int Port { get; }
        public int HttpPort { get; }
    }
}

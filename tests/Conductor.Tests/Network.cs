using System.Net;
using TalvoraDevice;
using Xunit;

namespace Conductor.Tests
{
    /// <summary>
    /// Tests that bind the discovery ports (15112, 15113) or the players' ports run one at a time.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class Network
    {
        public const string Name = "network";

        private static int _lastPort = 20000;

        /// <summary>A free pair of ports (control, HTTP) for a player, new for each player.</summary>
        public static int NextPort() => System.Threading.Interlocked.Add(ref _lastPort, 2);

        public static DeviceOptions Player(string name, string model, string address, int port = 12019) => new DeviceOptions
        {
            Name = name,
            Model = model,
            Version = "v3.01.011",
            Address = IPAddress.Parse(address),
            Port = port,
            HttpPort = port + 1,
        };
    }
}

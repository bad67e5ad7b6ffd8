/*
 * Describes a player found by discovery and turns it into an endpoint to connect to, always on the
 * same two fixed ports.
 */
using System;
using System.Threading.Tasks;
using Anyoung;
using Talvora.Core.Player;

namespace Talvora.Core.Abstractions
{
    /// <summary>A player as discovery found it.</summary>
    public class TalvoraInfo
    {
        /// <summary>The ports a player serves its control connection and its files on.</summary>
        private const int ControlPort = 12019;
        private const int FilePort = 80;

        public string Name { get; set; }
        public string IPAddress { get; set; }
        public Model? Model { get; set; }
        public string SoftwareVersion { get; set; }

        public Task<ITalvoraEndPoint> ResolveAsync(ITalvoraInfoBrowser browser) =>
            Task.FromResult<ITalvoraEndPoint>(new TalvoraEndPoint(Name, new ConnectionInfo(IPAddress, ControlPort, FilePort)));

        internal static TalvoraInfo From(TalvoraInformation talvora) => new TalvoraInfo
        {
            Name = talvora.Name,
            IPAddress = talvora.IPAddress.ToString(),
            Model = Enum.TryParse(talvora.ModelCode, out Model model) ? model : Player.Model.Unknown,
            SoftwareVersion = talvora.Version,
        };
    }
}

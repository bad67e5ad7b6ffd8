using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Talvora.Core.Player.DeviceControl
{
    /// <summary>The network storage servers the player uses.</summary>
    public class TalvoraNASList : DeviceControlBase
    {
        public TalvoraNASList(ITalvora talvora) : base(talvora)
        {
        }

        public IList<NASServer> Servers { get; private set; }

        public async Task LoadServers()
        {
            var result = await RequestAsync("nas.list").ConfigureAwait(false);
            Servers = result["servers"].ToObject<List<NASServer>>();
        }

        /// <summary>The player stops using the server.</summary>
        public Task RemoveServer(NASServer server) => RequestAsync("nas.remove", new { name = server.Name });

        /// <summary>The folders the server shares, read by the player.</summary>
        public async Task<IList<string>> LoadSharedFolders(string serverName)
        {
            var result = await RequestAsync("nas.folders", new { name = serverName }).ConfigureAwait(false);
            return result["folders"].Select(f => (string)f).ToList();
        }
    }

    public class NASServer
    {
        public string Name { get; set; }

        /// <summary>"SMB" or "NFS".</summary>
        public string Protocol { get; set; }
        public string IPAddress { get; set; }

        /// <summary>Whether the player reaches the server.</summary>
        public bool IsReachable { get; set; }
    }
}

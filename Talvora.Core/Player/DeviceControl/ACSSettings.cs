using System.Threading.Tasks;

namespace Talvora.Core.Player.DeviceControl
{
    /// <summary>The ACS unit (a storage and server unit) the player is linked to.</summary>
    public class ACSSettings : DeviceControlBase
    {
        public ACSSettings(ITalvora talvora) : base(talvora)
        {
        }

        /// <summary>The linked unit's name, kept while the unit can't be reached; null when none is linked.</summary>
        public string Name { get; private set; }

        /// <summary>Whether the linked unit answers on the network.</summary>
        public bool IsConnected { get; private set; }

        public string Ip { get; private set; }
        public string MacAddress { get; private set; }

        public async Task LoadInformation()
        {
            var info = await RequestAsync("acs.info").ConfigureAwait(false);
            Name = (string)info["name"];
            IsConnected = (bool)info["connected"];
            Ip = (string)info["ip"];
            MacAddress = (string)info["mac"];
        }

        /// <summary>Finds the linked unit again; false when it doesn't answer.</summary>
        public async Task<bool> Reconnect() => (bool)await RequestAsync("acs.reconnect").ConfigureAwait(false);

        /// <summary>Removes the link.</summary>
        public Task Disconnect() => RequestAsync("acs.disconnect");

        /// <summary>The ACS units the player finds on its network.</summary>
        public async Task<string[]> GetConnectableAcsNamesAsync() =>
            (await RequestAsync("acs.search").ConfigureAwait(false)).ToObject<string[]>();

        /// <summary>Links the player to the unit of that name; false when the player doesn't find it.</summary>
        public async Task<bool> Connect(string acsName) =>
            (bool)await RequestAsync("acs.connect", new { name = acsName }).ConfigureAwait(false);
    }
}

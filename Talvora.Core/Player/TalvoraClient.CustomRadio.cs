/*
 * Asks the player, in one request, to add a custom radio station with the given name and URL.
 */
using System.Threading.Tasks;

namespace Talvora.Core.Player
{
    internal sealed partial class TalvoraClient
    {
        public Task AddCustomRadioStationAsync(string name, string url) =>
            RequestAsync("radio.custom.add", new { name, url });
    }
}

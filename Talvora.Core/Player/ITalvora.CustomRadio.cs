using System.Threading.Tasks;

namespace Talvora.Core.Player
{
    public partial interface ITalvora
    {
        /// <summary>
        /// Adds an internet radio station of the user's own to the player; refused (a
        /// TalvoraRequestException) for a name already taken or an address that is not http(s).
        /// </summary>
        Task AddCustomRadioStationAsync(string name, string url);
    }
}

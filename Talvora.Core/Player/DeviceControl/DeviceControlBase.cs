using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Talvora.Core.Player.DeviceControl
{
    /// <summary>A page of the player's settings: requests to the player it belongs to.</summary>
    public abstract class DeviceControlBase
    {
        protected DeviceControlBase(ITalvora talvora)
        {
            Talvora = talvora;
        }

        protected ITalvora Talvora { get; }

        protected Task<JToken> RequestAsync(string method, object parameters = null) =>
            ((TalvoraClient)Talvora).RequestAsync(method, parameters);
    }
}

using System.Threading.Tasks;
using Talvora.Core.Setting;

namespace Talvora.Core.Player.DeviceControl
{
    /// <summary>Makes one player a copy of another: its library, playlists and settings.</summary>
    public class TalvoraClone
    {
        private readonly ConnectionInfo _source;
        private readonly ConnectionInfo _target;

        public TalvoraClone(ConnectionInfo source, ConnectionInfo target)
        {
            _source = source;
            _target = target;
        }

        /// <summary>
        /// The source player sends its content to the target player on behalf of this phone,
        /// which must be registered with both.
        /// </summary>
        public async Task CloneAsync()
        {
            var source = new TalvoraClient(null, _source.IPV4Address, _source.Port, _source.HttpPort);
            await source.RequestAsync("clone.start", new
            {
                address = _target.IPV4Address,
                port = _target.Port,
                phone = UserSetting.Setting.PhoneId,
            }).ConfigureAwait(false);
            await source.DisconnectAsync().ConfigureAwait(false);
        }
    }
}

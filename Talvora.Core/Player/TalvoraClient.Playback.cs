/*
 * Keeps the phone's copies of the player's queue, status, playlist names and volume in step with
 * the player. LoadPlaybackAsync subscribes to events once, then reads the full playback state. It
 * applies the queue before the status, because the status finds its current song by index in the
 * queue. Later "queue", "status", "playlists" and "volume" events update the same objects.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Talvora.Core.Player
{
    internal sealed partial class TalvoraClient
    {
        private readonly TalvoraStatus _status = new TalvoraStatus();
        private PlayerController _controller;
        /// <summary>
        /// Prevents OnPlaybackEvent from being added twice when LoadPlaybackAsync runs on each
        /// connection.
        /// </summary>
        private bool _followsPlayback;

        public ITalvoraStatus Status => _status;
        public IPlayerController Controller => PlayerController;
        public IVolumeController VolumeController { get; private set; }

        private PlayerController PlayerController => _controller ??= new PlayerController(this);

        public async Task CheckVolumeController()
        {
            var state = (JObject)await RequestAsync("volume.state").ConfigureAwait(false);
            // Null when the player's model reports no volume capabilities; otherwise a new
            // controller replaces the old one on each call.
            VolumeController = TalvoraVolumeController.HasVolume(state) ? new TalvoraVolumeController(this, state) : null;
        }

        /// <summary>On connecting: reads the player's queue, status, playlists and volume, and follows its events.</summary>
        private async Task LoadPlaybackAsync()
        {
            if (!_followsPlayback)
            {
                EventReceived += OnPlaybackEvent;
                _followsPlayback = true;
            }
            var state = await RequestAsync("playback.state").ConfigureAwait(false);
            // The queue must be in place first, since Apply looks up the current song in
            // PlayerController.Items by index.
            PlayerController.ApplyQueue((JObject)state["queue"]);
            _status.Apply((JObject)state["status"], PlayerController.Items);
            await PlayerController.LoadPlaylistNamesAsync().ConfigureAwait(false);
            await CheckVolumeController().ConfigureAwait(false);
        }

        private void OnPlaybackEvent(string name, JObject data)
        {
            switch (name)
            {
                case "queue":
                    // Those following the queue read the status's length with it.
                    _status.ApplyLength(((JArray)data["entries"]).Count);
                    PlayerController.ApplyQueue(data);
                    break;
                case "status":
                    _status.Apply(data, PlayerController.Items);
                    break;
                case "playlists":
                    PlayerController.ApplyPlaylistNames(data["names"]);
                    break;
                case "volume":
                    (VolumeController as TalvoraVolumeController)?.Apply(data);
                    break;
            }
        }
    }
}

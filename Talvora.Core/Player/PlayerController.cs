/*
 * Turns playback, queue and playlist actions into player requests, and mirrors the player's queue
 * and playlist names from its events. Requests only ask the player. The local queue changes only
 * when ApplyQueue takes the next "queue" event, which replaces the entry list and raises
 * PlaylistUpdated. Items added as objects are sent as their paths, and every add variant ends in
 * one queue.add request with a position word.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Talvora.Core.Contents;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Data.DB;
using Talvora.Core.Data.Services;
using Talvora.Core.Utility;

namespace Talvora.Core.Player
{
    /// <summary>
    /// Requests to the player for playback, its queue and its playlists. The queue is kept as the
    /// player's "queue" events tell it, with one item per entry for as long as the entry stays.
    /// </summary>
    internal sealed partial class PlayerController : IPlayerController
    {
        private readonly TalvoraClient _talvora;
        /// <summary>
        /// Replaced as a whole on each queue event, never changed in place.
        /// </summary>
        private IReadOnlyList<QueueEntry> _entries = Array.Empty<QueueEntry>();
        private IReadOnlyList<string> _playlistNames = Array.Empty<string>();

        public PlayerController(TalvoraClient talvora)
        {
            _talvora = talvora;
        }

        public IPlaylist Queue => this;
        public IPlayableItem this[int index] => _entries[index].Item;
        public int Count => _entries.Count;
        /// <summary>
        /// The sum of the entry lengths, in seconds.
        /// </summary>
        public int TotalDuration => _entries.Sum(e => e.Duration);
        /// <summary>
        /// A snapshot that later queue events don't change.
        /// </summary>
        internal IReadOnlyList<IPlayableItem> Items => _entries.Select(e => e.Item).ToList();

        public IReadOnlyList<string> PlaylistNames => _playlistNames;

        public event EventHandler<PlaylistUpdatedEventArgs> PlaylistUpdated;

        /// <summary>Takes a "queue" event.</summary>
        internal void ApplyQueue(JObject queue)
        {
            // Entry ids must be unique, because the next event keys a dictionary by them and
            // ToDictionary throws ArgumentException on duplicates. Reusing the known item keeps
            // one object per entry, so the by-reference lookup in Play keeps working across
            // events.
            var known = _entries.ToDictionary(e => e.Id, e => e.Item);
            // A new entry takes the track that ServiceManager.it.TrackOf gives, or else a
            // PlayingTrackFromDB built from the entry JSON.
            _entries = queue["entries"].Cast<JObject>()
                .Select(e => new QueueEntry((int)e["entry"], (int)e["duration"],
                    known.TryGetValue((int)e["entry"], out var item) ? item : ServiceManager.it.TrackOf(e) ?? new PlayingTrackFromDB(_talvora, e)))
                .ToList();
            PlaylistUpdated?.Invoke(this, new PlaylistUpdatedEventArgs());
        }

        /// <summary>Takes the playlist names, from a "playlists" event or the answer to playlist.names.</summary>
        internal void ApplyPlaylistNames(JToken names) => _playlistNames = names.ToObject<List<string>>();

        public Task Play() => _talvora.RequestAsync("playback.play");
        public Task Pause() => _talvora.RequestAsync("playback.pause");
        public Task Next() => _talvora.RequestAsync("playback.next");
        public Task Previous() => _talvora.RequestAsync("playback.previous");
        public Task SeekCurrent(int seconds) => _talvora.RequestAsync("playback.seek", new { seconds });

        /// <summary>
        /// Finds the entry by reference. An item not in the queue makes First throw
        /// InvalidOperationException.
        /// </summary>
        public Task Play(IPlayableItem queueItem) =>
            _talvora.RequestAsync("playback.play", new { entry = _entries.First(e => e.Item == queueItem).Id });

        public Task AddAsync(IPlayableItem item, OptionForAddPosition option = OptionForAddPosition.End) =>
            AddRangeAsync(new[] { item.ItemPath }, option);

        public Task AddAsync(string path, OptionForAddPosition option = OptionForAddPosition.End) =>
            AddRangeAsync(new[] { path }, option);

        public Task AddRangeAsync(IEnumerable<IPlayableItem> items, OptionForAddPosition? option = null) =>
            AddRangeAsync(items.Select(i => i.ItemPath), option ?? OptionForAddPosition.End);

        public Task AddRangeAsync(IEnumerable<string> paths, OptionForAddPosition option = OptionForAddPosition.End)
        {
            // End, and any option not listed, send "end".
            var position = option switch
            {
                OptionForAddPosition.Next => "next",
                OptionForAddPosition.PlayNow => "now",
                OptionForAddPosition.ReplaceQueue => "replace",
                OptionForAddPosition.ShuffleAndReplace => "shuffle",
                _ => "end",
            };
            return _talvora.RequestAsync("queue.add", new { paths, position });
        }

        public Task AddAlbumAsync(IAlbumFromDB album, OptionForAddPosition option) =>
            AddRangeAsync(ControllerUtil.GetSongs(album), option);

        public Task AddArtistAsync(IArtistFromDB artist, IArtistManager manager, OptionForAddPosition option) =>
            AddRangeAsync(ControllerUtil.GetAllSongsOf(manager, artist), option);

        public Task AddGenreAsync(IGenreFromDB genre, IGenreManager manager, OptionForAddPosition option) =>
            AddRangeAsync(ControllerUtil.GetAllSongsOf(manager, genre), option);

        public Task AddComposerAsync(IComposerFromDB composer, IComposerManager manager, OptionForAddPosition option) =>
            AddRangeAsync(ControllerUtil.GetAllSongsOf(manager, composer), option);

        public Task AddConductorAsync(IConductorFromDB conductor, IConductorManager manager, OptionForAddPosition option) =>
            AddRangeAsync(ControllerUtil.GetAllSongsOf(manager, conductor), option);

        public Task ClearAsync() => _talvora.RequestAsync("queue.clear");
        public Task ClearExceptCurrentlyPlayingAsync() => _talvora.RequestAsync("queue.clear", new { keepCurrent = true });
        public Task ShuffleItems() => _talvora.RequestAsync("queue.shuffle");
        /// <summary>
        /// Each options request sends only its own field.
        /// </summary>
        public Task SetConsume(bool consume) => _talvora.RequestAsync("playback.options", new { consume });
        public Task SetRandom(bool random) => _talvora.RequestAsync("playback.options", new { random });

        /// <summary>
        /// Any mode other than All or One sends "off".
        /// </summary>
        public Task SetRepeatMode(OptionForRepeat mode) => _talvora.RequestAsync("playback.options", new
        {
            repeat = mode switch
            {
                OptionForRepeat.All => "all",
                OptionForRepeat.One => "one",
                _ => "off",
            },
        });

        public async Task LoadPlaylistNamesAsync() =>
            ApplyPlaylistNames(await _talvora.RequestAsync("playlist.names").ConfigureAwait(false));

        public Task AddToPlaylistAsync(string name, IEnumerable<string> paths) =>
            _talvora.RequestAsync("playlist.add", new { name, paths });

        public Task RemovePlaylistAsync(string name) => _talvora.RequestAsync("playlist.remove", new { name });
        public Task ReplaceQueueWithPlaylistAsync(string name) => _talvora.RequestAsync("playlist.load", new { name });
        /// <summary>
        /// Sends playlist.load with no name.
        /// </summary>
        public Task LoadRecentPlayedSongsPlaylistAsync() => _talvora.RequestAsync("playlist.load");

        /// <summary>An entry of the player's queue: its id there, its length in seconds, and the song.</summary>
        private sealed record QueueEntry(int Id, int Duration, IPlayableItem Item);
    }
}

/*
 * Holds the player's playback state as last reported and raises PropertyChanged only for values
 * that actually changed. Apply reads a "status" object and turns its strings into enum values. It
 * finds the current song by its index in the queue passed in, so that queue has to be up to date
 * first. CurrentSongChanged fires only when the status names a different queue entry, and only
 * after all the properties are set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json.Linq;
using Talvora.Core.Contents.Streaming;

namespace Talvora.Core.Player
{
    /// <summary>The player's state as its last "status" event told it.</summary>
    internal sealed class TalvoraStatus : ITalvoraStatus
    {
        private IPlayableItem _currentSong;
        private int? _currentEntry;
        private PlayState _state;
        private int _elapsed;
        private int _duration;
        private bool _isRandom;
        private OptionForRepeat _repeatMode;
        private bool _isConsume;
        private OptionsMQADecodingStatus? _mqaDecodingStatus;
        private int _playlistLength;
        /// <summary>
        /// Stays -1 until the first status arrives.
        /// </summary>
        private int _currentTrackIndex = -1;
        private string _serviceStatus;
        private int _samplingRate;

        public IPlayableItem CurrentSong => _currentSong;
        public PlayState State => _state;
        public int Elapsed => _elapsed;
        public int Duration => _duration;
        public bool IsRandom => _isRandom;
        public OptionForRepeat RepeatMode => _repeatMode;
        public bool IsConsume => _isConsume;
        public OptionsMQADecodingStatus? MQADecodingStatus => _mqaDecodingStatus;
        public int PlaylistLength => _playlistLength;
        public int CurrentTrackIndex => _currentTrackIndex;
        public string ServiceStatus => _serviceStatus;
        public int SamplingRate => _samplingRate;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<SongChangedEventArgs> CurrentSongChanged;

        /// <summary>Takes a "status" event; the current song is the queue's entry it names.</summary>
        public void Apply(JObject status, IReadOnlyList<IPlayableItem> queue)
        {
            // Kept before any property changes so that the song-changed event can report where
            // playback was.
            var previousIndex = _currentTrackIndex;
            var entry = (int?)status["entry"];
            var index = (int)status["index"];
            // The "mqa" strings are OR'ed into one flags value starting from the default. A
            // missing or non-array "mqa" gives null, and an empty array gives the default value.
            // Each string must name an OptionsMQADecodingStatus member, or Enum.Parse throws.
            var mqa = status["mqa"] is JArray flags
                ? flags.Aggregate(default(OptionsMQADecodingStatus), (all, flag) => all | Enum.Parse<OptionsMQADecodingStatus>((string)flag))
                : (OptionsMQADecodingStatus?)null;
            // Any value other than "all" or "one", a missing one included, counts as Off; the play
            // state likewise falls back to Stopped.
            var repeat = (string)status["repeat"] switch
            {
                "all" => OptionForRepeat.All,
                "one" => OptionForRepeat.One,
                _ => OptionForRepeat.Off,
            };
            var state = (string)status["state"] switch
            {
                "play" => PlayState.Playing,
                "pause" => PlayState.Paused,
                _ => PlayState.Stopped,
            };

            // The song changes by entry id, not by index: a status that moves the playing entry to
            // a new index doesn't raise CurrentSongChanged.
            var songChanged = entry != _currentEntry;
            _currentEntry = entry;
            // Gives no song when there's no entry or the index is outside the queue; for example,
            // index 5 with a 3-item queue gives null.
            Set(ref _currentSong, entry == null || index < 0 || index >= queue.Count ? null : queue[index], nameof(CurrentSong));
            Set(ref _playlistLength, (int)status["length"], nameof(PlaylistLength));
            Set(ref _currentTrackIndex, index, nameof(CurrentTrackIndex));
            Set(ref _duration, (int)status["duration"], nameof(Duration));
            Set(ref _samplingRate, (int)status["samplingRate"], nameof(SamplingRate));
            Set(ref _mqaDecodingStatus, mqa, nameof(MQADecodingStatus));
            Set(ref _serviceStatus, (string)status["serviceStatus"], nameof(ServiceStatus));
            Set(ref _isRandom, (bool)status["random"], nameof(IsRandom));
            Set(ref _repeatMode, repeat, nameof(RepeatMode));
            Set(ref _isConsume, (bool)status["consume"], nameof(IsConsume));
            Set(ref _state, state, nameof(State));
            Set(ref _elapsed, (int)status["elapsed"], nameof(Elapsed));
            // The args carry the index before this status and the new one; the previous index is
            // -1 for the first song.
            if (songChanged)
                CurrentSongChanged?.Invoke(this, new SongChangedEventArgs(_currentSong, previousIndex, index));
        }

        /// <summary>Takes the length of a "queue" event, which comes before its "status".</summary>
        public void ApplyLength(int length) => Set(ref _playlistLength, length, nameof(PlaylistLength));

        private void Set<T>(ref T field, T value, string name)
        {
            // The same value raises no event, so a status that repeats the last one notifies no
            // one.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

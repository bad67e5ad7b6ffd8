using System;
using System.ComponentModel;
using Talvora.Core.Contents.Streaming;

namespace Talvora.Core.Player
{
    /// <summary>
    /// What the player is playing, kept up to date from the events it pushes. PropertyChanged is
    /// raised with the property's name, off the caller's thread.
    /// </summary>
    public interface ITalvoraStatus : INotifyPropertyChanged
    {
        /// <summary>The queue entry at CurrentTrackIndex, or null for an empty queue.</summary>
        IPlayableItem CurrentSong { get; }
        PlayState State { get; }
        /// <summary>Seconds into the current song.</summary>
        int Elapsed { get; }
        /// <summary>Length of the current song in seconds.</summary>
        int Duration { get; }
        bool IsRandom { get; }
        OptionForRepeat RepeatMode { get; }
        /// <summary>Songs played are taken off the queue.</summary>
        bool IsConsume { get; }
        /// <summary>Null while nothing plays; no flag set for a song that is not MQA.</summary>
        OptionsMQADecodingStatus? MQADecodingStatus { get; }
        int PlaylistLength { get; }
        /// <summary>Zero-based; -1 for an empty queue.</summary>
        int CurrentTrackIndex { get; }
        /// <summary>"CONCURERENT" while the streaming account plays on another device.</summary>
        string ServiceStatus { get; }
        /// <summary>Sampling rate of the current song, in Hz.</summary>
        int SamplingRate { get; }

        /// <summary>Raised when another queue entry becomes the current one; sender is the status.</summary>
        event EventHandler<SongChangedEventArgs> CurrentSongChanged;
    }

    /// <summary>NotRunning and Undefined are the names callers give to a state the player didn't tell.</summary>
    public enum PlayState
    {
        Undefined,
        NotRunning = Undefined,
        Stopped,
        Playing,
        Paused,
    }

    /// <summary>
    /// Off, All (the queue again) and One (the current song again; ContextSingle is the now-playing
    /// screen's name for it). Single (stop after the current song) and Unknown are named by the
    /// screens but the player reports neither.
    /// </summary>
    public enum OptionForRepeat
    {
        Off,
        All,
        One,
        ContextSingle = One,
        Single,
        Unknown,
    }

    /// <summary>How an MQA song is decoded: its kind, and its rate as a multiple of 44.1 or 48 kHz.</summary>
    [Flags]
    public enum OptionsMQADecodingStatus
    {
        Studio = 1,
        Authentication = 2,
        _2X = 4,
        _4X = 8,
        _8X = 16,
        _16X = 32,
    }

    public class SongChangedEventArgs : EventArgs
    {
        public SongChangedEventArgs(IPlayableItem song, int previousIndex, int currentIndex)
        {
            Song = song;
            PreviousIndex = previousIndex;
            CurrentIndex = currentIndex;
        }

        /// <summary>The new current song, or null when the queue emptied.</summary>
        public IPlayableItem Song { get; }
        public int PreviousIndex { get; }
        public int CurrentIndex { get; }
    }

    public static class PlayerHelper
    {
        /// <summary>A rate in Hz as it is shown, for example 44100 as "44.1kHz".</summary>
        public static string GetSamplingRate(int rate) =>
            (rate / 1000.0).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + "kHz";
    }
}

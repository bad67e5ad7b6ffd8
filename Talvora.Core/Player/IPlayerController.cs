using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Talvora.Core.Contents;
using Talvora.Core.Contents.Streaming;

namespace Talvora.Core.Player
{
    /// <summary>
    /// Plays and queues on the player, and keeps its named playlists. It is the queue itself too
    /// (Queue returns it); PlaylistUpdated is raised, with it as sender, whenever the queue changes.
    /// </summary>
    public partial interface IPlayerController : IPlaylist
    {
        IPlaylist Queue { get; }

        Task Play();
        Task Pause();
        Task Next();
        /// <summary>Back to the song before the current one.</summary>
        Task Previous();
        Task SeekCurrent(int seconds);
        /// <summary>Plays this entry of the queue.</summary>
        Task Play(IPlayableItem queueItem);

        Task AddAsync(IPlayableItem item, OptionForAddPosition option = OptionForAddPosition.End);
        /// <summary>Queues a file by its full path on the player.</summary>
        Task AddAsync(string path, OptionForAddPosition option = OptionForAddPosition.End);
        Task AddRangeAsync(IEnumerable<string> paths, OptionForAddPosition option = OptionForAddPosition.End);
        /// <summary>Queues an album's songs in track order.</summary>
        Task AddAlbumAsync(IAlbumFromDB album, OptionForAddPosition option);
        /// <summary>Queues the songs of an artist, album by album (as ControllerUtil.GetAllSongsOf gives them).</summary>
        Task AddArtistAsync(IArtistFromDB artist, IArtistManager manager, OptionForAddPosition option);
        Task AddGenreAsync(IGenreFromDB genre, IGenreManager manager, OptionForAddPosition option);
        Task AddComposerAsync(IComposerFromDB composer, IComposerManager manager, OptionForAddPosition option);
        Task AddConductorAsync(IConductorFromDB conductor, IConductorManager manager, OptionForAddPosition option);

        Task ClearAsync();
        Task ClearExceptCurrentlyPlayingAsync();
        /// <summary>Puts the queue in a random order.</summary>
        Task ShuffleItems();
        Task SetConsume(bool consume);
        /// <summary>What the app's shuffle button sets (through ToggleRandomWithDialog).</summary>
        Task SetRandom(bool random);
        /// <summary>What the app's repeat button sets (through NextRepeatModeWithDialog).</summary>
        Task SetRepeatMode(OptionForRepeat mode);

        /// <summary>The named playlists as LoadPlaylistNamesAsync last read them.</summary>
        IReadOnlyList<string> PlaylistNames { get; }
        Task LoadPlaylistNamesAsync();
        /// <summary>Adds the files to the end of the playlist, making it if there is none of that name.</summary>
        Task AddToPlaylistAsync(string name, IEnumerable<string> paths);
        Task RemovePlaylistAsync(string name);
        /// <summary>The queue becomes the playlist, and it plays from its first song.</summary>
        Task ReplaceQueueWithPlaylistAsync(string name);
        /// <summary>The queue becomes the songs played last (up to 2000, the latest first), and it plays.</summary>
        Task LoadRecentPlayedSongsPlaylistAsync();

        event EventHandler<PlaylistUpdatedEventArgs> PlaylistUpdated;
    }

    /// <summary>The player's queue.</summary>
    public interface IPlaylist
    {
        IPlayableItem this[int index] { get; }
        int Count { get; }
        /// <summary>Seconds, all entries together.</summary>
        int TotalDuration { get; }

        /// <summary>Queues the items where the option says; null appends them.</summary>
        Task AddRangeAsync(IEnumerable<IPlayableItem> items, OptionForAddPosition? option = null);
        /// <summary>Moves the entry at this place of the queue to another place.</summary>
        Task MoveAsync(int fromIndex, int toIndex);
        Task RemoveAtAsync(int index);
    }

    /// <summary>
    /// Where added songs go. Next, BehindCurrentItem and AppendNext are the names callers give to
    /// "after the current song"; PlayNow goes there too and plays the first of them; ReplaceQueue
    /// and ShuffleAndReplace empty the queue first and play.
    /// </summary>
    public enum OptionForAddPosition
    {
        End,
        Next,
        BehindCurrentItem = Next,
        AppendNext = Next,
        PlayNow,
        ReplaceQueue,
        ShuffleAndReplace,
    }

    public class PlaylistUpdatedEventArgs : EventArgs
    {
    }

    /// <summary>An entry of the queue (the item sheet shows no queue buttons for it).</summary>
    public interface IPlayingTrack : IPlayableItem
    {
    }
}

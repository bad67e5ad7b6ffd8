using System;
using Talvora.Core.Contents;
using Talvora.Core.Data.DB;

namespace Talvora.Core.Player
{
    /// <summary>
    /// The player's library: its database, downloaded when the phone connects and again when the
    /// player says its library changed, and the lists made from it; its folders.
    /// </summary>
    public partial interface ITalvora
    {
        ILibraryDatabase Database { get; }
        /// <summary>The lists by view type; null until the database opens (so are the managers below).</summary>
        ILibrary Managers { get; }
        ISongManager SongManager { get; }
        IAlbumManager AlbumManager { get; }
        IArtistManager ArtistManager { get; }
        IComposerManager ComposerManager { get; }
        IConductorManager ConductorManager { get; }
        IGenreManager GenreManager { get; }
        /// <summary>The browser of the player's folders that the folder list uses.</summary>
        IFileBrowser FileBrowser { get; }

        /// <summary>A browser of its own, at no folder until moved.</summary>
        IFileBrowser CreateFileBrowser();

        /// <summary>The database's download starts; raised off the caller's thread.</summary>
        event EventHandler<DatabaseDownloadingEventArgs> OnDBDownloadStarted;
        /// <summary>The file downloading, the bytes so far and the total.</summary>
        event EventHandler<Tuple<string, long, long>> OnDBDownloadProgress;
        /// <summary>True when the database was downloaded and opened, false when it could not be.</summary>
        event EventHandler<bool> OnDatabaseOpened;
        /// <summary>The library changed on the player and its database was opened again (OnDatabaseOpened follows).</summary>
        event EventHandler<DatabaseUpdatedEventArgs> OnDatabaseUpdated;
    }
}

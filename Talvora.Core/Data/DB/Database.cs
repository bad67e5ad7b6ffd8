using System;
using System.Collections.Generic;

namespace Talvora.Core.Data.DB
{
    /// <summary>The player's library database, as downloaded.</summary>
    public interface ILibraryDatabase
    {
        bool IsOpen();
        /// <summary>The folders the library can be narrowed to (FilterTypes.Folder): those just under each disk.</summary>
        IReadOnlyList<string> FolderFilters { get; }
    }

    /// <summary>The player's library changed and the database was downloaded again.</summary>
    public class DatabaseUpdatedEventArgs : EventArgs
    {
    }

    /// <summary>The database's download starts.</summary>
    public class DatabaseDownloadingEventArgs : EventArgs
    {
    }
}

namespace Talvora.Core.Data.DB
{
    internal sealed class LibraryDatabase : ILibraryDatabase
    {
        /// <summary>The managers of the database opened last; null until one is.</summary>
        public Library Library { get; private set; }
        public IReadOnlyList<string> FolderFilters { get; private set; }

        public bool IsOpen() => Library != null;

        public void Open(LibraryData data)
        {
            FolderFilters = data.FolderFilters;
            Library = new Library(data);
        }
    }
}

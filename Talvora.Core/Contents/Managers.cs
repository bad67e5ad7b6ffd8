using System.Collections.Generic;

namespace Talvora.Core.Contents
{
    /// <summary>The library's lists, one manager per view type.</summary>
    public interface ILibrary
    {
        /// <summary>The manager of a view type; null for a view type the library has no list of.</summary>
        IDataManager<IDatabaseItem> this[EViewType viewType] { get; }
        /// <summary>The filter given last.</summary>
        DataFilter Filter { get; }

        /// <summary>Narrows the list of a view type to what passes the filter.</summary>
        void FilterWith(DataFilter filter, EViewType viewType);
    }

    /// <summary>A list of the library: the items that pass its filter, in its order.</summary>
    public interface IDataManager<out T> : IReadOnlyList<T>, ISortable
    {
        /// <summary>Narrows the list, in place, to the items that pass the filter.</summary>
        void FilterWith(DataFilter filter);
        /// <summary>The first items of the whole list, in its order, that pass the filter.</summary>
        IReadOnlyList<T> SearchFromTop(DataFilter filter, int count);
        /// <summary>The names in the whole list that contain the text.</summary>
        List<string> GetSuggestion(string text);
    }

    public interface IDataManagerWithSubManager<T> : IDataManager<T>
    {
        ISubManager GetSubManagerOf(T item);
    }

    /// <summary>What the library holds of one artist, genre, composer or conductor.</summary>
    public interface ISubManager
    {
        /// <summary>Its albums that have songs passing the manager's filter, by title.</summary>
        IReadOnlyList<IAlbumFromDB> GetAlbums();
    }

    public interface ISongManager : IDataManager<ISongFromDB>
    {
        int GetSongCountOfArtist(int artistId, DataFilter filter);
        int GetSongCountOfGenre(int genreId, DataFilter filter);
        /// <summary>The paths of the first songs of the list.</summary>
        IEnumerable<string> GetFilePaths(int max);
    }

    public interface IAlbumManager : IDataManager<IAlbumFromDB>
    {
        IAlbumFromDB GetAlbumByID(int id);
        IAlbumFromDB GetAlbumBySongID(int songId);
        /// <summary>The album of the song at this path, or null.</summary>
        IAlbumFromDB GetAlbumByFilePath(string path);
        int GetAlbumCountOfArtist(int artistId, DataFilter filter);
        int GetAlbumCountOfGenre(int genreId, DataFilter filter);
        /// <summary>Whether the album has a front (kind 0) or back (kind 1) cover.</summary>
        bool HasImageForAlbumID(int albumId, int kind);
        bool HasImageForAlbumID(int albumId, bool BackSide) => HasImageForAlbumID(albumId, BackSide ? 1 : 0);
        /// <summary>The cover's URL on the player, or null when it has none.</summary>
        string GetLargeSizeFrontCoverURLByAlbumID(int albumId);
        string GetLargeSizeBackCoverURLByAlbumID(int albumId);
        string GetLargeSizeFrontCoverURLBySongID(int songId);
        /// <summary>The cover of the album of the song at this path, or null.</summary>
        byte[] GetImageByFilePath(string path);
        byte[] GetImageBySongId(int songId);
        byte[] GetSmallImageBySongId(int songId);
    }

    public interface IArtistManager : IDataManagerWithSubManager<IArtistFromDB>
    {
        IArtistFromDB GetArtistByID(int id);
        /// <summary>The first artist of the song.</summary>
        IArtistFromDB GetArtistBySongID(int songId);
    }

    public interface IComposerManager : IDataManagerWithSubManager<IComposerFromDB>
    {
        IComposerFromDB GetComposerByID(int id);
        IComposerFromDB GetComposerBySongID(int songId);
    }

    public interface IConductorManager : IDataManagerWithSubManager<IConductorFromDB>
    {
        IConductorFromDB GetConductorByID(int id);
        IConductorFromDB GetConductorBySongID(int songId);
    }

    public interface IGenreManager : IDataManagerWithSubManager<IGenreFromDB>
    {
        IGenreFromDB GetGenreByID(int id);
        IGenreFromDB GetGenreBySongID(int songId);
    }
}

namespace Talvora.Core
{
    /// <summary>
    /// The kinds of list the browser and search show. Browser tab p is (EViewType)(p + 1). The
    /// browser names some values in the plural, the other screens in the singular: both name the
    /// same value.
    /// </summary>
    public enum EViewType
    {
        None = 0,
        Song = 1,
        Songs = Song,
        Album = 2,
        Albums = Album,
        Artist = 3,
        Artists = Artist,
        Genre = 4,
        Genres = Genre,
        Composer = 5,
        Composers = Composer,
        Conductor = 6,
        Conductors = Conductor,
        Folders = 7,
        /// <summary>Streaming services only; the browser shows it in the composers' tab.</summary>
        Playlist = 8,
        PlayLists = Playlist,
        AlbumArtist = 9,
        eGenre_ByCategory = 10,
    }
}

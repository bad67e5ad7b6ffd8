namespace Talvora.Core
{
    public static class LibraryItemExtensions
    {
        /// <summary>The name a page of the artist's (composer's, conductor's) albums is titled with.</summary>
        public static string GetTitle(this IArtistFromDB artist) => artist.ArtistName;

        public static string GetTitle(this IGenreFromDB genre) => genre.Name;
    }
}

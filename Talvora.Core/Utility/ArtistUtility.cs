namespace Talvora.Core.Utility
{
    /// <summary>Artist texts for the lists. Partial: each part of the core adds its own.</summary>
    public static partial class ArtistUtility
    {
        /// <summary>A song row's detail line, e.g. "Mara Lindqvist · 4:14"; the duration alone when the artist is unknown.</summary>
        public static string GetArtistNameWithDuration(ISongFromDB song)
        {
            var duration = song.Duration.ToTimeString();
            return string.IsNullOrEmpty(song.ArtistName) ? duration : $"{song.ArtistName} · {duration}";
        }
    }
}

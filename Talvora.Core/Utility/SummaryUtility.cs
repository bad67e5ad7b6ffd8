using Talvora.Core.Contents.Streaming;

namespace Talvora.Core.Utility
{
    public static class SummaryUtility
    {
        /// <summary>The title of an artist's full biography page.</summary>
        public static string GetTitle(IStreamingArtist artist) => artist.ArtistName;
    }
}

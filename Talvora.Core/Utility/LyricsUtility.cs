using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Talvora.Core.Contents;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Data.DB;

namespace Talvora.Core.Utility
{
    public static class LyricsUtility
    {
        /// <summary>
        /// The song's lyrics, from the player whose library the manager holds; null when the song
        /// is not in that library or the player has no lyrics for it.
        /// </summary>
        public static async Task<string> GetLyricsAsync(this IPlayableItem song, ISongManager manager)
        {
            var inLibrary = manager.SearchFromTop(new DataFilter(), int.MaxValue).OfType<SongFromDB>().FirstOrDefault(s => s.ItemPath == song.ItemPath);
            if (inLibrary == null)
                return null;
            using var answer = await inLibrary.Library.Client.Http.GetAsync("lyrics/" + Uri.EscapeDataString(song.ItemPath.TrimStart('/'))).ConfigureAwait(false);
            if (answer.StatusCode == HttpStatusCode.NotFound)
                return null;
            return await answer.EnsureSuccessStatusCode().Content.ReadAsStringAsync().ConfigureAwait(false);
        }
    }
}

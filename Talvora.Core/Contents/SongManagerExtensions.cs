using System;
using System.Linq;
using System.Threading.Tasks;
using Talvora.Core.Data.DB;
using Talvora.Core.Player;

namespace Talvora.Core.Contents
{
    public static class SongManagerExtensions
    {
        /// <summary>The queue becomes the manager's songs in a random order (up to 2000 of them), and plays.</summary>
        public static Task PlayRandomAsync(this ISongManager songManager)
        {
            var songs = songManager.OfType<SongFromDB>().ToList();
            if (songs.Count == 0)
                return Task.CompletedTask;
            var paths = songs.Select(s => s.ItemPath).OrderBy(p => Random.Shared.Next()).Take(2000);
            return songs[0].Library.Client.Controller.AddRangeAsync(paths, OptionForAddPosition.ReplaceQueue);
        }
    }
}

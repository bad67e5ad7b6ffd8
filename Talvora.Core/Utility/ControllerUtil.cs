using System.Collections.Generic;
using System.Linq;
using Talvora.Core.Contents;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Data.DB;

namespace Talvora.Core.Utility
{
    /// <summary>The songs to queue for a library item.</summary>
    public static class ControllerUtil
    {
        /// <summary>
        /// The songs of an artist, genre, composer or conductor: album by album as the manager lists
        /// them (by title, under its filter), each in track order.
        /// </summary>
        public static IEnumerable<IPlayableItem> GetAllSongsOf<T>(IDataManagerWithSubManager<T> manager, T item)
        {
            var songsOfItem = ((NamedItem)(object)item).SongList;
            return manager.GetSubManagerOf(item).GetAlbums().SelectMany(GetSongs).Where(s => songsOfItem.Contains((SongFromDB)s)).ToList();
        }

        /// <summary>The album's songs in disc and track order.</summary>
        public static IEnumerable<IPlayableItem> GetSongs(IAlbumFromDB album)
        {
            album.LoadSongs();
            return album.Songs;
        }
    }
}

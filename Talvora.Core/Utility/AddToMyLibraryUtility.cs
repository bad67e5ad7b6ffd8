using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Player;
using Talvora.Core.Setting;

namespace Talvora.Core.Utility
{
    public enum MyLibraryStatus
    {
        NotAvailable,
        CanAdd,
        CanRemove,
    }

    /// <summary>
    /// My Library: a service's tracks kept in the player's own library, by their item paths
    /// ("qobuz://track/ID").
    /// </summary>
    public static class AddToMyLibraryUtility
    {
        /// <summary>
        /// CanAdd for a track, album or playlist of a service logged in; CanRemove for a library song
        /// or album that came from a service; NotAvailable otherwise, and without a player.
        /// </summary>
        public static MyLibraryStatus GetMyLibraryStatus(ITalvora talvora, object item)
        {
            if (talvora == null)
                return MyLibraryStatus.NotAvailable;
            switch (item)
            {
                case IStreamingTrack _:
                case IStreamingAlbum _:
                case IStreamingPlaylist _:
                    return ((IStreamingFavoritable)item).IsFavoritable() ? MyLibraryStatus.CanAdd : MyLibraryStatus.NotAvailable;
                case ISongFromDB song:
                    return IsFromService(song) ? MyLibraryStatus.CanRemove : MyLibraryStatus.NotAvailable;
                case IAlbumFromDB album:
                    album.LoadSongs();
                    return album.Songs.Any(IsFromService) ? MyLibraryStatus.CanRemove : MyLibraryStatus.NotAvailable;
                default:
                    return MyLibraryStatus.NotAvailable;
            }
        }

        /// <summary>
        /// Adds the item's tracks to the player's library; with shouldAddRelatingSongsToMyLibrary
        /// set, a track brings its whole album.
        /// </summary>
        public static Task AddToMyLibraryAsync(ITalvora talvora, IStreamingServiceObject item)
        {
            var streamingObject = (StreamingObject)item;
            var related = UserSetting.Setting.App.Get(FieldsForAppConfig.shouldAddRelatingSongsToMyLibrary, false);
            return ((TalvoraClient)talvora).RequestAsync("library.streaming.add", new JObject
            {
                ["service"] = item.ServiceType.Prefix(),
                ["kind"] = streamingObject.Kind,
                ["id"] = streamingObject.Id,
                ["related"] = related,
            });
        }

        public static Task RemoveFromMyLibraryAsync(ConnectionInfo connectionInfo, ISong song) =>
            RemoveAsync(connectionInfo, new[] { ((ISongFromDB)song).ItemPath });

        public static Task RemoveFromMyLibraryAsync(ConnectionInfo connectionInfo, IAlbumFromDB album)
        {
            album.LoadSongs();
            return RemoveAsync(connectionInfo, album.Songs.Where(IsFromService).Select(s => s.ItemPath));
        }

        private static bool IsFromService(ISongFromDB song) => song.ItemPath.ServiceForPrefix() != ContentType.Local;

        private static async Task RemoveAsync(ConnectionInfo connectionInfo, IEnumerable<string> paths)
        {
            using var connection = await TalvoraConnection.OpenAsync(connectionInfo.IPV4Address, connectionInfo.Port).ConfigureAwait(false);
            await connection.RequestAsync("library.streaming.remove", new { paths = paths.ToList() }).ConfigureAwait(false);
        }
    }
}

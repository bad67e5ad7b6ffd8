using Android.App;
using Talvora.Core;
using Talvora.Core.Contents;
using Talvora.Core.Player;

namespace Conductor.Util
{
    public static class SummaryUtils
    {
        /// <summary>
        /// The browser's toolbar text: for the library, how many items the (filtered) list of the
        /// view holds; for a streaming service, the title of the chosen tab. Null when there is
        /// nothing to show.
        /// </summary>
        public static string GetSummary(ITalvora talvora, ContentType serviceType, EViewType viewType, DataFilter filter, string title)
        {
            if (serviceType != ContentType.Local)
            {
                return title;
            }

            var manager = talvora.Managers?[viewType];
            var plural = GetPlural(viewType);
            if (manager == null || plural == 0)
            {
                return null;
            }
            var count = manager.Count;
            return Application.Context.Resources.GetQuantityString(plural, count, count);
        }

        private static int GetPlural(EViewType viewType)
        {
            switch (viewType)
            {
                case EViewType.Song: return Resource.Plurals.Browser_MenuItemCount_AllTracks;
                case EViewType.Album: return Resource.Plurals.Browser_MenuItemCount_Albums;
                case EViewType.Artist: return Resource.Plurals.Browser_MenuItemCount_Artists;
                case EViewType.Genre: return Resource.Plurals.Browser_MenuItemCount_Genres;
                case EViewType.Composer: return Resource.Plurals.Browser_MenuItemCount_Composers;
                case EViewType.Conductor: return Resource.Plurals.Browser_MenuItemCount_Conductors;
                case EViewType.AlbumArtist: return Resource.Plurals.Browser_MenuItemCount_AlbumArtists;
                case EViewType.Playlist: return Resource.Plurals.Browser_MenuItemCount_Playlists;
                default: return 0;
            }
        }
    }
}

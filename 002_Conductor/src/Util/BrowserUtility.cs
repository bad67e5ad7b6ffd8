/*
 * Maps browser view types and content services to menu resources, filter titles and list
 * positions, and keeps favorite lists and their RecyclerView adapters in step. GetResources picks
 * the local or streaming table, GetIndex turns a view type into a position in that table, and
 * GetFilters draws filter titles from the open local database or from the current streaming
 * service.
 */
using System;
using System.Collections.Generic;
using Talvora.Core;
using Talvora.Core.Contents;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Data.Services;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;

namespace Conductor.Util
{
    static class BrowserUtility
    {
        /// <summary>
        /// Each pair holds a plural resource for the item count and a string resource for the
        /// title; the Folders entry carries 0 in place of a plural id.
        /// </summary>
        static readonly (int, int)[] localViewtypeResource = { (Resource.Plurals.Browser_MenuItemCount_AllTracks,      Resource.String.AllTracks),
                                                               (Resource.Plurals.Browser_MenuItemCount_Albums,         Resource.String.AllAlbums),
                                                               (Resource.Plurals.Browser_MenuItemCount_Artists,        Resource.String.AllArtists),
                                                               (Resource.Plurals.Browser_MenuItemCount_Genres,         Resource.String.AllGenres),
                                                               (Resource.Plurals.Browser_MenuItemCount_Composers,      Resource.String.AllComposers),
                                                               (Resource.Plurals.Browser_MenuItemCount_Conductors,     Resource.String.AllConductors),
                                                               (0,                                                     Resource.String.Folders) };

        /// <summary>
        /// Streaming services have no composer, album artist or song artist entries: position 3
        /// (view type Genre) holds the genres, and Playlists takes position 4.
        /// </summary>
        static readonly (int, int)[] streamingViewtypeResource = { (Resource.Plurals.Browser_MenuItemCount_AllTracks,      Resource.String.AllTracks),
                                                                   (Resource.Plurals.Browser_MenuItemCount_Albums,         Resource.String.AllAlbums),
                                                                   (Resource.Plurals.Browser_MenuItemCount_Artists,        Resource.String.AllArtists),
                                                                   (Resource.Plurals.Browser_MenuItemCount_Genres,         Resource.String.AllGenres),
                                                                   (Resource.Plurals.Browser_MenuItemCount_Playlists,      Resource.String.StreamingPlaylists) };

        public static (int, int)[] GetResources(ContentType serviceType)
        {
            (int, int)[] resources = { };

            // Any other service type, Search included, gets the empty array, so callers must cope
            // with a length of zero.
            switch (serviceType)
            {
                case ContentType.Local:
                    resources = localViewtypeResource;
                    break;
                case ContentType.Qobuz:
                case ContentType.Tidal:
                case ContentType.Deezer:
                case ContentType.Highresaudio:
                    resources = streamingViewtypeResource;
                    break;
                default:
                    break;
            }

            return resources;
        }

        /// <summary>
        /// Search always maps to position 0 and eGenre_ByCategory to 4; otherwise the enum value
        /// minus one is used, so a view type whose value is 3 gives 2.
        /// </summary>
        public static int GetIndex(EViewType viewType, ContentType serviceType)
        {
            if (serviceType == ContentType.Search)
                return 0;
            if (viewType == EViewType.eGenre_ByCategory)
                return 4;

            var index = (int)viewType - 1;
            // Streaming tables end at position 4, so for every non-local service a larger index is
            // clamped, e.g. value 7 gives 6 and then 4; local indices are not clamped.
            if (index > 4 && serviceType != ContentType.Local)
            {
                index = 4;
            }
            return index;
        }

        public static IReadOnlyList<string> GetFilters(bool isLocal, EViewType viewType)
        {
            // Stays null when the local database is missing or closed, or when no streaming
            // service is current; the local branch ignores viewType.
            IReadOnlyList<string> items = null;
            if(isLocal)
            {
                var db = TalvoraHelper.CurrentTalvora?.Database;
                if (db != null && db.IsOpen())
                {
                    items = db.FolderFilters;
                }
            }
            else
            {
                items = ServiceManager.it.CurrentService?.TitlesForViewType(viewType);
            }
            return items;
        }

        /// <summary>
        /// Changes the list on the calling thread first, then posts the adapter notification and
        /// title refresh through runOnUiThread, so the adapter is told only after the list already
        /// holds the change.
        /// </summary>
        public static void UpdateFavorites<T>(T item, bool favorite, List<T> items, RecyclerView.Adapter adapter, Action<Action> runOnUiThread, Action updateFragmentTitle) where T : IStreamingServiceObject
        {
            if (favorite)
            {
                // Add
                var index = 0;
                // Favorites go to the front, and the list is not checked for an existing copy of
                // the item.
                items.Insert(index, item);
                runOnUiThread(() =>
                {
                    adapter.NotifyItemInserted(index);
                    updateFragmentTitle();
                });
            }
            else
            {
                // Remove
                var index = items.IndexOf(item);
                // An item not found by IndexOf, which compares by equality, leaves both list and
                // adapter untouched.
                if (index == -1)
                    return;

                items.RemoveAt(index);
                runOnUiThread(() =>
                {
                    adapter.NotifyItemRemoved(index);
                    updateFragmentTitle();
                });
            }
        }
    }
}

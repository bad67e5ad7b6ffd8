/*
 * Lists a streaming service's playlists in a grid, fed either by a task handed in by another
 * fragment or by ApplyFilter for a title. When a task is given, OnViewCreated shows a single
 * placeholder row, then awaits the task and refills the same list the adapter holds. Both scroll
 * signals call OnScrolledToEnd, which loads the next page behind a placeholder and appends it.
 * Tapping opens the playlist's detail page, and a long press shows a popup for it. Service events
 * for favorites and for the user's own playlists keep a matching list in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using Talvora.Core;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Data.Services;
using Talvora.Core.Utility;
using Conductor.Adapters;
using Conductor.Fragments.Details;
using Conductor.UI;
using Conductor.Util;

namespace Conductor.Fragments.ViewTypeFragments
{
    class StreamingPlaylistFragment : AndroidX.Fragment.App.Fragment, IStreamingFragment
    {
        /// <summary>
        /// This is the collection being shown; it is set from PlaylistsTask or ApplyFilter, and it
        /// is the one OnScrolledToEnd pages.
        /// </summary>
        IStreamingObjectCollection<IStreamingPlaylist> playlists;

        RecyclerView recyclerView;
        FastScroller _fastScroller;
        StreamingPlaylistAdapter adapter;
        EventHandler backStackChanged;
        EndOfScrollListener endOfScrollListener;

        /// <summary>
        /// This is the list bound to the adapter; if it is set before the view exists,
        /// OnViewCreated shows it as is.
        /// </summary>
        public List<IStreamingPlaylist> Playlists { get; set; }
        /// <summary>
        /// The genre fragment assigns this when a genre offering playlists is tapped; OnViewCreated
        /// awaits it.
        /// </summary>
        public Task<IStreamingObjectCollection<IStreamingPlaylist>> PlaylistsTask { get; set; }
        IStreamingObjectCollection<IStreamingServiceObject> IStreamingFragment.Collection => playlists;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.RecyclerViewWithFastScroller, null);
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
            recyclerView.SetGridLayout(Context);

            _fastScroller = view.FindViewById<FastScroller>(Resource.Id.fastscroller);
            _fastScroller.ScrolledToEnd += (_s, _e) => OnScrolledToEnd();

            return view;
        }

        protected void Adapter_ItemClick(object sender, EventArgs e)
        {
            var position = recyclerView.GetChildAdapterPosition((View)sender);
            // A position outside the list gives null, and that null is passed on as is, here and
            // in the long-press handler.
            var item = Playlists.ElementAtOrDefault(position);

            BrowserFragment.Instance?.AppBar?.SetExpanded(expanded: false, animated: true);
            ((IFragmentNavigator)Activity).PushFragment(new StreamingPlaylistDetailFragment { Playlist = item });
        }

        protected void Adapter_ItemLongClick(object sender, EventArgs e)
        {
            var position = recyclerView.GetChildAdapterPosition((View)sender);
            var item = Playlists.ElementAtOrDefault(position);

            var fragment = ContentPopupFragment.NewInstance;
            fragment.Item = item;
            fragment.Show(ParentFragmentManager.BeginTransaction(), "bottomSheet");
        }

        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var activity = Activity as IFragmentNavigator;
            // Removed in OnDestroyView, so each view creation adds it once.
            ParentFragmentManager.BackStackChanged += backStackChanged = (object sender, EventArgs e) => activity?.OnBackStackChanged((AndroidX.Fragment.App.FragmentManager)sender);
            // Both service subscriptions are dropped in OnDestroyView, along with the back-stack
            // handler.
            ServiceManager.it.FavoriteItemStatusChanged += OnFavoriteItemStatusChanged;
            ServiceManager.it.MyPlaylistCreatedOrDeleted += OnMyPlaylistCreatedOrDeleted;

            // A single null entry stands for a loading row until the task completes; it replaces
            // any list set earlier.
            if (PlaylistsTask != null)
                Playlists = new List<IStreamingPlaylist> { null };

            // With neither a task nor a preset list, no adapter is set and the grid stays empty
            // until ApplyFilter.
            if (Playlists != null)
            {
                adapter = new StreamingPlaylistAdapter(Playlists);
                adapter.ItemClick += Adapter_ItemClick;
                adapter.ItemLongClick += Adapter_ItemLongClick;

                // The listener is attached before the first page arrives; OnScrolledToEnd does
                // nothing while playlists is still null.
                recyclerView.AddOnScrollListener(endOfScrollListener = new EndOfScrollListener(OnScrolledToEnd));
                recyclerView.SetAdapter(adapter);
                _fastScroller.SetRecyclerView(recyclerView);
            }

            if (PlaylistsTask != null)
            {
                playlists = await PlaylistsTask;
                // Clearing and refilling the same list keeps the adapter's reference valid, so one
                // NotifyDataSetChanged replaces the placeholder with the loaded playlists.
                Playlists.Clear();
                Playlists.AddRange(playlists);
                adapter.NotifyDataSetChanged();
            }
        }

        public override void OnDestroyView()
        {
            ServiceManager.it.FavoriteItemStatusChanged -= OnFavoriteItemStatusChanged;
            ServiceManager.it.MyPlaylistCreatedOrDeleted -= OnMyPlaylistCreatedOrDeleted;
            ParentFragmentManager.BackStackChanged -= backStackChanged;
            base.OnDestroyView();
        }

        public async Task ApplyFilter(string title)
        {
            // The field is assigned together with the local, so paging and the event handlers
            // follow the new collection even before it loads.
            var collection = playlists = ServiceManager.it.CurrentService?.GetCollectionForTitle<IStreamingPlaylist>(EViewType.Playlist, title);

            if (collection == null)
                return;

            // A count of -1 makes the first page load behind a dialog before the list is rebuilt.
            if (collection.Count == -1)
            {
                await ActivityHelper.RunOnBackgroundWithDialog(Context, collection.LoadNextAsync());
            }

            // A fresh list and adapter replace the old ones, and the service events keep going to
            // the handlers below.
            Playlists = collection.ToList();
            adapter = new StreamingPlaylistAdapter(Playlists);
            adapter.ItemClick += Adapter_ItemClick;
            adapter.ItemLongClick += Adapter_ItemLongClick;

            // The scroll listener of the list shown before goes, so one listener pages the list.
            recyclerView.RemoveOnScrollListener(endOfScrollListener);
            recyclerView.AddOnScrollListener(endOfScrollListener = new EndOfScrollListener(OnScrolledToEnd));
            recyclerView.SetAdapter(adapter);
            _fastScroller.SetRecyclerView(recyclerView);
        }

        private bool _isLoading;
        async void OnScrolledToEnd()
        {
            if (_isLoading)
                return;

            _isLoading = true;

            if (playlists == null || playlists.FullyLoaded)
            {
                _isLoading = false;
                return;
            }

            // With 20 playlists loaded, the placeholder goes in at 20; this relies on the list
            // holding exactly the loaded items.
            var index = playlists.CountForLoadedItems;
            Playlists.Add(null);
            adapter.NotifyItemInserted(index);

            // This is compared after the await so that a page is dropped if ApplyFilter has since
            // replaced its collection.
            var loading = playlists;
            await playlists.LoadNextAsync();

            // A filter applied meanwhile shows another list; the page loaded belongs to the old one.
            if (loading != playlists)
            {
                _isLoading = false;
                return;
            }

            Playlists.RemoveAt(index);
            adapter.NotifyItemRemoved(index);

            // The loaded count minus the old end is the size of the new page; for example, 45 - 20
            // = 25 items are copied from index 20.
            var count = playlists.CountForLoadedItems - index;
            var list = playlists.GetRange(index, count);
            Playlists.AddRange(list);

            adapter.NotifyItemRangeInserted(index, count);

            _isLoading = false;

            BrowserFragment.Instance.UpdateSummary(EViewType.Playlist, playlists.Title);
        }

        void OnFavoriteItemStatusChanged(IStreamingService service, IStreamingFavoritable item, bool favorite)
        {
            // The handler acts only when the shown collection is the favorites one and the changed
            // item is a playlist.
            if (playlists.IsFavoritesCollection())
            {
                // The helper gets the list, the adapter and Activity.RunOnUiThread so its changes
                // run on the UI thread, along with a callback that refreshes the summary.
                if (item is IStreamingPlaylist playlist)
                    BrowserUtility.UpdateFavorites(playlist, favorite, Playlists, adapter, Activity.RunOnUiThread, updateFragmentTitle: () => BrowserFragment.Instance.UpdateSummary(EViewType.Playlist, playlists.Title));
            }
        }

        void OnMyPlaylistCreatedOrDeleted(IStreamingService service, IStreamingPlaylist playlist, bool created)
        {
            // Only the user's own playlist collection, matched by its title against
            // ServiceManager.MyPlaylist, reacts to creations and deletions.
            if (playlists == null || playlists.Title != ServiceManager.MyPlaylist)
                return;

            // created takes the place of the favorite flag, so the same helper adds or removes the
            // playlist.
            BrowserUtility.UpdateFavorites(playlist, created, Playlists, adapter, Activity.RunOnUiThread, updateFragmentTitle: () => BrowserFragment.Instance.UpdateSummary(EViewType.Playlist, playlists.Title));
        }
    }
}

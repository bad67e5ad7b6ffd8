/*
 * Shows streaming albums in a grid that pages in more items as the user scrolls. The list comes
 * either from Albums directly, or from AlbumsTask, which shows one null placeholder row until the
 * task completes. The albums collection is the paged source, and Albums is the adapter's copy,
 * with a temporary null row while a page loads. Both the scroll listener and the fast scroller
 * trigger OnScrolledToEnd, and a flag lets only one load run at a time. ApplyFilter swaps in a new
 * collection and adapter, and favorite changes update the list while it shows favorites.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Data.Services;
using Conductor.Adapters;
using Conductor.UI;
using Conductor.Util;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Threading.Tasks;
using Talvora.Core.Contents;
using Talvora.Core.Utility;

namespace Conductor.Fragments.ViewTypeFragments
{
    public class StreamingAlbumFragment : Fragment, IStreamingFragment
    {
        RecyclerView recyclerView;
        FastScroller _fastScroller;
        StreamingAlbumAdapter adapter;
        /// <summary>
        /// The source that pages load into; it is replaced by ApplyFilter.
        /// </summary>
        IStreamingObjectCollection<IStreamingAlbum> albums;
        EventHandler backStackChanged;
        EndOfScrollListener endOfScrollListener;
        /// <summary>
        /// May contain null entries that stand for loading rows.
        /// </summary>
        public List<IStreamingAlbum> Albums { get; set; }
        /// <summary>
        /// When set, it takes precedence, and Albums is replaced by a single placeholder row.
        /// </summary>
        public Task<IStreamingObjectCollection<IStreamingAlbum>> AlbumsTask { get; set; }

        IStreamingObjectCollection<IStreamingServiceObject> IStreamingFragment.Collection => albums;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.Streaming, null);

            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.my_recycler_view);
            recyclerView.SetGridLayout(Context);
            recyclerView.HasFixedSize = true;

            _fastScroller = view.FindViewById<FastScroller>(Resource.Id.fastscroller);
            _fastScroller.ScrolledToEnd += (_s, _e) =>
            {
                OnScrolledToEnd();
            };

            return view;
        }

        void Adapter_ItemClick(object sender, EventArgs e)
        {
            var index = recyclerView.GetChildAdapterPosition(sender as View);
            // ElementAtOrDefault yields null for an out-of-range position, including -1 for a view
            // without one.
            var album = Albums.ElementAtOrDefault(index);
            ShowDetailOfAlbum(album, (IFragmentNavigator)Activity);
        }

        public static void ShowDetailOfAlbum(IStreamingAlbum album, IFragmentNavigator activity)
        {
            BrowserFragment.Instance?.AppBar?.SetExpanded(false, true);
            activity?.PushFragment(new Details.StreamingAlbumDetailFragment() { Album = album });
        }

        private void Adapter_ItemLongClick(object sender, EventArgs e)
        {
            var index = recyclerView.GetChildAdapterPosition(sender as View);
            var album = Albums.ElementAtOrDefault(index);
            var popup = ContentPopupFragment.NewInstance;
            popup.Item = album;
            popup.Show(ParentFragmentManager.BeginTransaction(), "bottomSheet");
        }

        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            var activity = this.Activity as IFragmentNavigator;
            // Removed in OnDestroyView, so each view creation adds it once.
            this.ParentFragmentManager.BackStackChanged += backStackChanged = (sender, e) =>
            {
                activity?.OnBackStackChanged((AndroidX.Fragment.App.FragmentManager)sender);
            };

            ServiceManager.it.FavoriteItemStatusChanged += OnFavoriteItemStatusChanged;
            if (AlbumsTask != null)
                Albums = new List<IStreamingAlbum>() { null };

            if (Albums != null)
            {
                adapter = new StreamingAlbumAdapter(Albums);
                adapter.ItemClick += Adapter_ItemClick;
                adapter.ItemLongClick += Adapter_ItemLongClick;
                recyclerView.AddOnScrollListener(endOfScrollListener = new EndOfScrollListener(OnScrolledToEnd));
                recyclerView.SetAdapter(adapter);
                _fastScroller.SetRecyclerView(recyclerView);
            }

            if (AlbumsTask != null)
            {
                albums = await AlbumsTask;
                // Replaces the placeholder with the loaded albums in the same list instance the
                // adapter holds.
                Albums.Clear();
                Albums.AddRange(albums);
                adapter.NotifyDataSetChanged();
            }
        }

        public override void OnDestroyView()
        {
            ServiceManager.it.FavoriteItemStatusChanged -= OnFavoriteItemStatusChanged;
            ParentFragmentManager.BackStackChanged -= backStackChanged;
            base.OnDestroyView();
        }

        public async Task ApplyFilter(string title)
        {
            // A null service or collection leaves the current list and adapter in place.
            albums = ServiceManager.it.CurrentService?.GetCollectionForTitle<IStreamingAlbum>(Talvora.Core.EViewType.Album, title);
            if (albums == null)
                return;
            // A Count of -1 is treated as nothing loaded yet, so the first page is fetched behind
            // a dialog before the copy is made.
            if (albums.Count == -1)
                await ActivityHelper.RunOnBackgroundWithDialog(Context, albums.LoadNextAsync());

            Albums = albums.ToList();
            adapter = new StreamingAlbumAdapter(Albums);
            adapter.ItemClick += Adapter_ItemClick;
            adapter.ItemLongClick += Adapter_ItemLongClick;
            // The scroll listener of the list shown before goes, so one listener pages the list.
            recyclerView.RemoveOnScrollListener(endOfScrollListener);
            recyclerView.AddOnScrollListener(endOfScrollListener = new EndOfScrollListener(OnScrolledToEnd));
            recyclerView.SetAdapter(adapter);
            _fastScroller.SetRecyclerView(recyclerView);
        }

        /// <summary>
        /// Shared by both scroll triggers so that overlapping end-of-scroll events start only one
        /// load.
        /// </summary>
        bool _isLoading;
        private async void OnScrolledToEnd()
        {
            if (_isLoading)
                return;

            _isLoading = true;
            if (albums == null || albums.FullyLoaded)
            {
                _isLoading = false;
                return;
            }

            // The placeholder goes where the next page starts: with 50 loaded it sits at 50. After
            // the load brings the total to 100, count is 50, and items 50-99 are inserted at 50.
            var index = albums.CountForLoadedItems;
            Albums.Add(null);
            adapter.NotifyItemInserted(index);

            // Captured so the check after the await can tell whether ApplyFilter replaced the
            // collection.
            var loading = albums;
            await albums.LoadNextAsync();

            // A filter applied meanwhile shows another list; the page loaded belongs to the old one.
            if (loading != albums)
            {
                _isLoading = false;
                return;
            }

            Albums.RemoveAt(index);
            adapter.NotifyItemRemoved(index);
            var count = albums.CountForLoadedItems - index;
            var range = albums.GetRange(index, count);
            Albums.AddRange(range);
            adapter.NotifyItemRangeInserted(index, count);
            _isLoading = false;

            BrowserFragment.Instance.UpdateSummary(Talvora.Core.EViewType.Album, albums.Title);
        }

        /// <summary>
        /// Acts only while a favorites collection is shown and only for albums; the UI update is
        /// marshalled through the activity's RunOnUiThread.
        /// </summary>
        private void OnFavoriteItemStatusChanged(IStreamingService service, IStreamingFavoritable item, bool favorite)
        {
            if (albums.IsFavoritesCollection())
            {
                if (item is IStreamingAlbum album)
                    BrowserUtility.UpdateFavorites(album, favorite, Albums, adapter, Activity.RunOnUiThread, () => BrowserFragment.Instance.UpdateSummary(Talvora.Core.EViewType.Album, albums.Title));
            }
        }
    }
}

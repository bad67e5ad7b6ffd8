/*
 * Shows streaming artists in a grid that loads further pages when the end of the list is reached.
 * The artists collection is the paged source, and Artists is the list handed to the adapter.
 * Artists gets a null row during loading, either as the single row while ArtistsTask runs or
 * appended while a page loads. The scroll listener and the fast scroller both call
 * OnScrolledToEnd, where a flag keeps loads from overlapping. ApplyFilter replaces the collection,
 * adapter and listener. Favorite changes patch the list when a favorites collection is shown.
 */
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Talvora.Core.Contents;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Data.Services;
using Conductor.Adapters;
using Conductor.UI;
using Conductor.Util;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Android.OS;
using Talvora.Core.Utility;

namespace Conductor.Fragments.ViewTypeFragments
{
    public class StreamingArtistFragment : Fragment, IStreamingFragment
    {
        RecyclerView recyclerView;
        FastScroller _fastScroller;
        StreamingArtistAdapter adapter;
        /// <summary>
        /// The source pages are loaded into; ApplyFilter replaces it.
        /// </summary>
        IStreamingObjectCollection<IStreamingArtist> artists;
        EventHandler backStackChanged;
        EndOfScrollListener endOfScrollListener;
        /// <summary>
        /// Adapter data; null entries are loading rows.
        /// </summary>
        public List<IStreamingArtist> Artists { get; set; }
        /// <summary>
        /// If set before view creation, Artists becomes one placeholder row and is refilled when
        /// the task completes.
        /// </summary>
        public Task<IStreamingObjectCollection<IStreamingArtist>> ArtistsTask { get; set; }

        IStreamingObjectCollection<IStreamingServiceObject> IStreamingFragment.Collection => artists;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.Streaming, null);

            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.my_recycler_view);
            recyclerView.SetGridLayout(Context);

            _fastScroller = view.FindViewById<FastScroller>(Resource.Id.fastscroller);
            // Ends reached through the fast scroller share the same loading guard as normal
            // scrolling.
            _fastScroller.ScrolledToEnd += (_s, _e) =>
            {
                OnScrolledToEnd();
            };

            return view;
        }

        void Adapter_ItemClick(object sender, EventArgs e)
        {
            var index = recyclerView.GetChildAdapterPosition(sender as View);
            // A position of -1 or one past the end gives a null artist rather than an exception.
            var artist = Artists.ElementAtOrDefault(index);
            ShowAlbumOfArtist(artist, (IFragmentNavigator)Activity);
        }

        public static void ShowAlbumOfArtist(IStreamingArtist artist, IFragmentNavigator activity)
        {
            BrowserFragment.Instance?.AppBar?.SetExpanded(false, true);
            activity?.PushFragment(new Details.StreamingArtistDetailFragment() { Artist = artist });
        }

        private void OnItemLongClicked(object sender, EventArgs e)
        {
            var index = recyclerView.GetChildAdapterPosition((sender as View));
            var artist = Artists.ElementAtOrDefault(index);
            // The menu opens only for entries in the favorites category, never for a null
            // placeholder row.
            if (artist?.ServiceType != Talvora.Core.ContentType.FavoritesCategory)
                return;
            var popup = ContentPopupFragment.NewInstance;
            popup.Item = artist;
            popup.Show(ParentFragmentManager.BeginTransaction(), "ArtistFragmentBottomSheet");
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
            if (ArtistsTask != null)
                Artists = new List<IStreamingArtist>() { null };

            if (Artists != null)
            {
                adapter = new StreamingArtistAdapter(Artists);
                adapter.ItemClick += Adapter_ItemClick;
                adapter.ItemLongClick += OnItemLongClicked;
                recyclerView.AddOnScrollListener(endOfScrollListener = new EndOfScrollListener(OnScrolledToEnd));
                recyclerView.SetAdapter(adapter);
                _fastScroller.SetRecyclerView(recyclerView);
            }

            if (ArtistsTask != null)
            {
                artists = await ArtistsTask;
                Artists.Clear();
                // Filling the existing list keeps the adapter's reference valid, and a full
                // refresh follows.
                Artists.AddRange(artists);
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
            artists = ServiceManager.it.CurrentService?.GetCollectionForTitle<IStreamingArtist>(Talvora.Core.EViewType.Artist, title);
            if (artists == null)
                return;
            // A Count of -1 is taken as not loaded, so the first page loads behind a dialog before
            // Artists is copied.
            if (artists.Count == -1)
                await ActivityHelper.RunOnBackgroundWithDialog(Context, artists.LoadNextAsync());

            // A snapshot of the items loaded so far; later pages are appended by OnScrolledToEnd.
            Artists = artists.ToList();
            adapter = new StreamingArtistAdapter(Artists);
            adapter.ItemClick += Adapter_ItemClick;
            adapter.ItemLongClick += OnItemLongClicked;
            // The scroll listener of the list shown before goes, so one listener pages the list.
            recyclerView.RemoveOnScrollListener(endOfScrollListener);
            recyclerView.AddOnScrollListener(endOfScrollListener = new EndOfScrollListener(OnScrolledToEnd));
            recyclerView.SetAdapter(adapter);
            _fastScroller.SetRecyclerView(recyclerView);
        }

        /// <summary>
        /// Set for the whole load so that a second trigger returns at once.
        /// </summary>
        bool _isLoading;
        private async void OnScrolledToEnd()
        {
            if (_isLoading)
                return;
            _isLoading = true;
            // Nothing to page without a collection or once it is fully loaded; the flag is cleared
            // on the way out.
            if (artists == null || artists.FullyLoaded)
            {
                _isLoading = false;
                return;
            }

            // Index of the first item of the next page, where the placeholder row goes.
            var index = artists.CountForLoadedItems;
            Artists.Add(null);
            adapter.NotifyItemInserted(index);

            // Compared after the await to drop a page that belongs to a replaced collection.
            var loading = artists;
            await artists.LoadNextAsync();

            // A filter applied meanwhile shows another list; the page loaded belongs to the old one.
            if (loading != artists)
            {
                _isLoading = false;
                return;
            }

            Artists.RemoveAt(index);
            adapter.NotifyItemRemoved(index);
            // Items loaded by this call: 30 before and 60 after gives count 30, taken from index
            // 30.
            var count = artists.CountForLoadedItems - index;
            var range = artists.GetRange(index, count);
            Artists.AddRange(range);
            adapter.NotifyItemRangeInserted(index, count);
            _isLoading = false;

            BrowserFragment.Instance.UpdateSummary(Talvora.Core.EViewType.Artist, artists.Title);
        }

        public override void OnStop()
        {
            base.OnStop();
        }

        public override void OnAttach(Android.Content.Context context)
        {
            base.OnAttach(context);
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Ignored unless the current collection holds favorites and the item is an artist; the
        /// list update goes through the activity's UI thread.
        /// </summary>
        private void OnFavoriteItemStatusChanged(IStreamingService service, IStreamingFavoritable item, bool favorite)
        {
            if (artists.IsFavoritesCollection())
            {
                if (item is IStreamingArtist artist)
                    BrowserUtility.UpdateFavorites(artist, favorite, Artists, adapter, Activity.RunOnUiThread, () => BrowserFragment.Instance.UpdateSummary(Talvora.Core.EViewType.Artist, artists.Title));
            }
        }
    }
}

/*
 * Shows a streaming service's songs as a vertical list, or, when a filter title yields genres, a
 * grid of genres in the same view. Songs arrive either from a task handed in by another fragment
 * or from ApplyFilter; while the task runs, a single placeholder row is shown. ApplyFilter
 * switches the layout and adapter to match the collection type and keeps only one of tracks and
 * genres set. Track lists page through OnScrolledToEnd; a tapped genre loads its sub-genres and
 * opens them in a new titled fragment. The one-argument OnViewCreated runs after each setup of the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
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
    class StreamingSongFragment : AndroidX.Fragment.App.Fragment, IStreamingFragment, ISongFragment
    {
        RecyclerView recyclerView;
        FastScroller _fastScroller;
        StreamingSongAdapter adapter;

        /// <summary>
        /// After ApplyFilter at most one of these is set; tracks is the collection that is paged
        /// and reported as Collection.
        /// </summary>
        IStreamingObjectCollection<IStreamingTrack> tracks;
        IStreamingObjectCollection<IStreamingGenre> genres;
        EventHandler backStackChanged;
        EndOfScrollListener endOfScrollListener;

        public List<IStreamingTrack> Songs { get; set; }
        /// <summary>
        /// This holds the genres shown in grid mode, and Songs keeps its last value meanwhile.
        /// </summary>
        public List<IStreamingGenre> Genres { get; set; }
        public Task<IStreamingObjectCollection<IStreamingTrack>> SongsTask { get; set; }

        IStreamingObjectCollection<IStreamingServiceObject> IStreamingFragment.Collection => tracks;

        /// <summary>
        /// This is true only in song mode: a song list exists and no genre list has replaced it.
        /// </summary>
        bool ISongFragment.HasSongs => Songs != null && genres == null;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.SongRecyclerViewWithFastScroller, null);
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.song_recycler_view);
            // Songs use a linear layout; ApplyFilter switches to a grid for genres and back again
            // for songs.
            recyclerView.SetLinearLayout(Context);

            _fastScroller = view.FindViewById<FastScroller>(Resource.Id.fastscroller);
            _fastScroller.ScrolledToEnd += (_s, _e) => OnScrolledToEnd();

            return view;
        }

        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // This subscription is removed again in OnDestroyView, like the back-stack handler.
            ServiceManager.it.FavoriteItemStatusChanged += OnFavoriteItemStatusChanged;
            var activity = Activity as IFragmentNavigator;
            // Removed in OnDestroyView, so each view creation adds it once.
            ParentFragmentManager.BackStackChanged += backStackChanged = (object sender, EventArgs e) => activity?.OnBackStackChanged((AndroidX.Fragment.App.FragmentManager)sender);

            // A one-entry null list stands for a loading row while SongsTask runs.
            if (SongsTask != null)
                Songs = new List<IStreamingTrack> { null };

            if (Songs != null)
            {
                // Every song adapter built in this fragment is created with removable: false.
                adapter = new StreamingSongAdapter(Songs, recyclerView, ParentFragmentManager, removable: false);
                recyclerView.SetAdapter(adapter);
                recyclerView.AddOnScrollListener(endOfScrollListener = new EndOfScrollListener(OnScrolledToEnd));
                _fastScroller.SetRecyclerView(recyclerView);
            }

            if (SongsTask != null)
            {
                // The genre fragment sets SongsTask for a genre offering tracks; the same Songs
                // instance is cleared and refilled, so the adapter only needs
                // NotifyDataSetChanged.
                tracks = await SongsTask;
                Songs.Clear();
                Songs.AddRange(tracks);
                adapter.NotifyDataSetChanged();
            }

            // This runs once the list is in place, which means after the awaited task when there
            // is one.
            this.OnViewCreated(view);
        }

        public override void OnDestroyView()
        {
            ServiceManager.it.FavoriteItemStatusChanged -= OnFavoriteItemStatusChanged;
            ParentFragmentManager.BackStackChanged -= backStackChanged;
            base.OnDestroyView();
        }

        public async Task ApplyFilter(string title)
        {
            // With no service manager, no current service or no collection, the current list stays
            // in place.
            var collection = ServiceManager.it?.CurrentService?.GetCollectionForTitle(EViewType.Song, title);

            if (collection == null)
                return;

            // A count of -1 loads a first page behind a dialog before the collection type is
            // checked.
            if (collection.Count == -1)
                await ActivityHelper.RunOnBackgroundWithDialog(Context, collection.LoadNextAsync());

            if (collection is IStreamingObjectCollection<IStreamingTrack> newTracks)
            {
                tracks = newTracks;
                genres = null;

                Songs = newTracks.ToList();
                adapter = new StreamingSongAdapter(Songs, recyclerView, ParentFragmentManager, removable: false);
                // The scroll listener of the list shown before goes, so one listener pages the list.
                recyclerView.RemoveOnScrollListener(endOfScrollListener);
                recyclerView.AddOnScrollListener(endOfScrollListener = new EndOfScrollListener(OnScrolledToEnd));
                // The layout is reset because an earlier genre filter may have switched the view
                // to a grid.
                recyclerView.SetLinearLayout(Context);
                recyclerView.SetAdapter(adapter);
                _fastScroller.SetRecyclerView(recyclerView);
            }
            else if (collection is IStreamingObjectCollection<IStreamingGenre> newGenres)
            {
                tracks = null;
                genres = newGenres;

                Genres = newGenres.ToList();
                // This adapter is held in a local, since genres are not paged and tracks is null
                // in this mode.
                var adapter = new StreamingGenreAdapter(Genres);
                adapter.ItemClick += OnGenreItemClicked;

                recyclerView.SetGridLayout(Context);
                recyclerView.SetAdapter(adapter);
                _fastScroller.SetRecyclerView(recyclerView);
            }

            // View is the fragment's current root, passed to the same one-argument OnViewCreated
            // as at creation.
            this.OnViewCreated(View);
        }

        private bool _isLoading;
        async void OnScrolledToEnd()
        {
            if (_isLoading)
                return;

            _isLoading = true;

            // Genre mode (tracks is null) and fully loaded collections load nothing.
            if (tracks == null || tracks.FullyLoaded)
            {
                _isLoading = false;
                return;
            }

            // With 100 tracks loaded, the placeholder row takes index 100; this matches Songs only
            // while it holds exactly the loaded tracks.
            var index = tracks.CountForLoadedItems;
            Songs.Add(null);
            adapter.NotifyItemInserted(index);

            // This is checked after the await so that a page belonging to a collection replaced by
            // ApplyFilter is not spliced into the new list.
            var loading = tracks;
            await tracks.LoadNextAsync();

            // A filter applied meanwhile shows another list; the page loaded belongs to the old one.
            if (loading != tracks)
            {
                _isLoading = false;
                return;
            }

            Songs.RemoveAt(index);
            adapter.NotifyItemRemoved(index);

            // This is the new page size: a load from 100 to 150 gives count 50, copied from index
            // 100.
            var count = tracks.CountForLoadedItems - index;
            var list = tracks.GetRange(index, count);
            Songs.AddRange(list);

            adapter.NotifyItemRangeInserted(index, count);

            _isLoading = false;

            BrowserFragment.Instance.UpdateSummary(EViewType.Song, tracks.Title);
        }

        void OnFavoriteItemStatusChanged(IStreamingService service, IStreamingFavoritable item, bool favorite)
        {
            // Only a favorites collection of tracks follows favorite changes, and only for track
            // items.
            if (tracks != null && tracks.IsFavoritesCollection())
            {
                // The helper gets RunOnUiThread for its list and adapter changes, along with a
                // callback that refreshes the song summary.
                if (item is IStreamingTrack song)
                    BrowserUtility.UpdateFavorites(song, favorite, Songs, adapter, Activity.RunOnUiThread, updateFragmentTitle: () => BrowserFragment.Instance.UpdateSummary(EViewType.Song, tracks.Title));
            }
        }

        void ISongFragment.OnMoreButtonClicked(object sender, EventArgs e)
        {
            // The popup is offered for the whole tracks collection, not for a single song.
            ContentPopupFragment.Show(tracks, ParentFragmentManager, "StreamingSongFragmentBottomSheet");
        }

        async void OnGenreItemClicked(object sender, EventArgs e)
        {
            var position = recyclerView.GetChildAdapterPosition((View)sender);
            // Every genre in this grid is taken to carry sub-genres, and Genres[position] indexes
            // the list directly.
            IStreamingGenreWithSubGenres genre = (IStreamingGenreWithSubGenres)Genres[position];

            // Sub-genres load behind a dialog before the app bar collapses and the next fragment
            // is pushed with the genre's title.
            var subgenres = await ActivityHelper.RunOnBackgroundWithDialog(Context, genre.LoadSubGenresAsync());

            BrowserFragment.Instance?.AppBar?.SetExpanded(expanded: false, animated: true);

            var fragment = new StreamingSubGenreFragment { SubGenres = subgenres };
            var nextFragment = new WithTitleFragment { Fragment = fragment, Title = genre.GetTitle() };
            ((IFragmentNavigator)Activity).PushFragment(nextFragment);
        }
    }
}

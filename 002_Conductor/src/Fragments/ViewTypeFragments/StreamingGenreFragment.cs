/*
 * Shows the current streaming service's genre view as a grid that holds either albums or genres,
 * depending on which collection ApplyFilter gets for a title. ApplyFilter swaps the adapter and
 * the scroll listener, and keeps at most one of the two collection fields set. Album lists grow
 * page by page: the fast scroller and the end-of-scroll listener both call OnScrolledToEnd, which
 * appends each new page behind a placeholder row. A tapped genre starts loading its albums,
 * playlists or tracks, hands that task to a new fragment and pushes it with the genre's title; a
 * tapped album opens its detail page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Talvora.Core;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Data.Services;
using Talvora.Core.Utility;
using Conductor.Fragments;
using Conductor.Fragments.Details;
using Conductor.UI;
using Conductor.Util;

namespace Conductor.Fragments.ViewTypeFragments
{
    public class StreamingGenreFragment : AndroidX.Fragment.App.Fragment, IStreamingFragment
    {
        RecyclerView recyclerView;
        FastScroller _fastScroller;

        /// <summary>
        /// After ApplyFilter only one of these two is non-null, and only albums is paged.
        /// </summary>
        IStreamingObjectCollection<IStreamingAlbum> albums;
        IStreamingObjectCollection<IStreamingGenre> genres;

        /// <summary>
        /// These are the adapter-side copies of the collections; Albums also holds a null
        /// placeholder row while a page loads.
        /// </summary>
        List<IStreamingAlbum> Albums;
        List<IStreamingGenre> Genres;
        Adapters.StreamingAlbumAdapter adapter;
        EventHandler backStackChanged;
        EndOfScrollListener endOfScrollListener;

        /// <summary>
        /// Reports whichever collection is on screen: the album collection if set, otherwise the
        /// genre collection, or null before any filter.
        /// </summary>
        IStreamingObjectCollection<IStreamingServiceObject> IStreamingFragment.Collection => (IStreamingObjectCollection<IStreamingServiceObject>)albums ?? genres;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.RecyclerViewWithFastScroller, null);
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
            recyclerView.SetGridLayout(Context);

            _fastScroller = view.FindViewById<FastScroller>(Resource.Id.fastscroller);
            // The fast scroller's end signal goes to the same paging method as the scroll
            // listener; _isLoading keeps the two from loading one page twice.
            _fastScroller.ScrolledToEnd += (_s, _e) => OnScrolledToEnd();

            return view;
        }

        /// <summary>
        /// It is set for the length of one page load in OnScrolledToEnd.
        /// </summary>
        private bool _isLoading;

        void Genre_ItemClick(object sender, EventArgs e)
        {
            var position = recyclerView.GetChildAdapterPosition((View)sender);
            // ElementAtOrDefault yields null for a position outside the list, such as -1 for a
            // view no longer bound, and that null falls through to the default case below.
            var item = Genres.ElementAtOrDefault(position);

            AndroidX.Fragment.App.Fragment fragment;

            // Cases are tried in order, so a genre that offers albums as well as playlists or
            // tracks opens as albums. The load task starts here and the new fragment awaits it
            // itself.
            switch (item)
            {
                case IStreamingGenreWithAlbums top:
                    fragment = new StreamingAlbumFragment { AlbumsTask = top.LoadAlbumsAsync() };
                    break;
                case IStreamingGenreWithPlaylists top:
                    fragment = new StreamingPlaylistFragment { PlaylistsTask = top.LoadPlaylistsAsync() };
                    break;
                case IStreamingGenreWithTracks top:
                    fragment = new StreamingSongFragment { SongsTask = top.LoadTracksAsync() };
                    break;
                default:
                    fragment = null;
                    break;
            }

            // A genre with none of the three capabilities, or no genre at all, opens nothing.
            if (fragment == null)
                return;

            BrowserFragment.Instance?.AppBar?.SetExpanded(expanded: false, animated: true);

            var nextFragment = new WithTitleFragment { Fragment = fragment, Title = item.GetTitle() };
            ((IFragmentNavigator)Activity).PushFragment(nextFragment);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            var activity = Activity as IFragmentNavigator;
            // Removed in OnDestroyView, so each view creation adds it once.
            ParentFragmentManager.BackStackChanged += backStackChanged = (object sender, EventArgs e) => activity?.OnBackStackChanged((AndroidX.Fragment.App.FragmentManager)sender);
        }

        public override void OnDestroyView()
        {
            ParentFragmentManager.BackStackChanged -= backStackChanged;
            base.OnDestroyView();
        }

        public async System.Threading.Tasks.Task ApplyFilter(string title)
        {
            // With no current service or no collection for the title, the shown list and its
            // listener stay as they are.
            var collection = ServiceManager.it.CurrentService?.GetCollectionForTitle(EViewType.Genre, title);

            if (collection == null)
                return;

            // A count of -1 makes the first page load behind a dialog before anything is shown.
            if (collection.Count == -1)
            {
                await ActivityHelper.RunOnBackgroundWithDialog(Context, collection.LoadNextAsync());

                // The fragment may have been detached during the wait; Context is then null and
                // the result is dropped.
                if (Context == null)
                    return;
            }
            if (collection is IStreamingObjectCollection<IStreamingAlbum> newAlbums)
            {
                albums = newAlbums;
                genres = null;

                // ToList copies the loaded items, so later pages reach the screen only through
                // OnScrolledToEnd.
                Albums = newAlbums.ToList();
                adapter = new Adapters.StreamingAlbumAdapter(Albums);
                adapter.ItemClick += Album_ItemClick;

                recyclerView.SetAdapter(adapter);
                _fastScroller.SetRecyclerView(recyclerView);
            }
            else if (collection is IStreamingObjectCollection<IStreamingGenre> newGenres)
            {
                albums = null;
                genres = newGenres;

                Genres = newGenres.ToList();
                // This adapter is held in a local, since genres are not paged here.
                var adapter = new Adapters.StreamingGenreAdapter(Genres);
                adapter.ItemClick += Genre_ItemClick;
                recyclerView.SetAdapter(adapter);
                _fastScroller.SetRecyclerView(recyclerView);
            }

            // The scroll listener of the list shown before goes, so one listener pages the list.
            recyclerView.RemoveOnScrollListener(endOfScrollListener);
            recyclerView.AddOnScrollListener(endOfScrollListener = new EndOfScrollListener(OnScrolledToEnd));
        }

        void Album_ItemClick(object sender, EventArgs e)
        {
            var position = recyclerView.GetChildAdapterPosition((View)sender);
            // This is null for an out-of-range position, and the detail fragment gets the value as
            // it is.
            var album = Albums.ElementAtOrDefault(position);

            BrowserFragment.Instance?.AppBar?.SetExpanded(expanded: false, animated: true);
            ((IFragmentNavigator)Activity).PushFragment(new StreamingAlbumDetailFragment { Album = album });
        }

        async void OnScrolledToEnd()
        {
            if (_isLoading)
                return;

            _isLoading = true;

            // There is nothing to page while genres are shown (albums is null) or once the
            // collection reports itself fully loaded.
            if (albums == null || albums.FullyLoaded)
            {
                _isLoading = false;
                return;
            }

            // The list mirrors the loaded items, so the placeholder lands at index; with 50 albums
            // loaded it sits at 50.
            var index = albums.CountForLoadedItems;
            Albums.Add(null);
            adapter.NotifyItemInserted(index);

            // This is kept so that after the await the code can tell whether ApplyFilter replaced
            // the collection.
            var loading = albums;
            await albums.LoadNextAsync();

            // A filter applied meanwhile shows another list; the page loaded belongs to the old one.
            if (loading != albums)
            {
                _isLoading = false;
                return;
            }

            // The placeholder leaves before the new page goes in, so positions stay aligned.
            Albums.RemoveAt(index);
            adapter.NotifyItemRemoved(index);

            // If the page brought the loaded count from 50 to 80, count is 30 and items 50 to 79
            // are appended.
            var count = albums.CountForLoadedItems - index;
            var list = albums.GetRange(index, count);
            Albums.AddRange(list);

            adapter.NotifyItemRangeInserted(index, count);

            _isLoading = false;

            // The browser's summary for the genre view is refreshed with the collection's title
            // after the count has grown.
            BrowserFragment.Instance.UpdateSummary(EViewType.Genre, albums.Title);
        }
    }
}

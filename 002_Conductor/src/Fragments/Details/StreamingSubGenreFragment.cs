/*
 * Lists the subgenres of a streaming genre in a fast-scrolling grid. Tapping one collapses the
 * browser app bar and pushes a titled song list for that subgenre. The list stays empty when no
 * `SubGenres` are set before the view is created.
 */
using System;

using Android.OS;
using Android.Views;

using AndroidX.RecyclerView.Widget;

using Talvora.Core.Contents.Streaming;

using Conductor.Adapters;
using Conductor.Fragments.ViewTypeFragments;
using Conductor.UI;
using Conductor.Util;

namespace Conductor.Fragments.Details
{
    public class StreamingSubGenreFragment : AndroidX.Fragment.App.Fragment
    {
        public IStreamingObjectCollection<IStreamingGenre> SubGenres { get; set; } 

        RecyclerView recyclerView;
        FastScroller _fastScroller;
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflated without a parent, so the layout's root parameters are not resolved against
            // the container.
            return inflater.Inflate(Resource.Layout.fragment_subgenre, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.RecyclerView);
            recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            recyclerView.SetItemAnimator(new DefaultItemAnimator());
            _fastScroller = view.FindViewById<FastScroller>(Resource.Id.FastScroller);

            if (SubGenres == null)
                return;

            var adapter = new StreamingGenreAdapter(SubGenres);
            adapter.ItemClick += OnGenreItemClicked;

            // Applied after the linear layout manager set above, and only when subgenres are
            // present.
            recyclerView.SetGridLayout(Context);
            recyclerView.SetAdapter(adapter);
            _fastScroller.SetRecyclerView(recyclerView);
        }

        void OnGenreItemClicked(object sender, EventArgs e)
        {
            // The sender is the tapped item view, and its adapter position indexes `SubGenres`.
            // The item must implement `IStreamingGenreWithTracks`, or the cast throws.
            int itemPosition = recyclerView.GetChildAdapterPosition((View)sender);
            var item = (IStreamingGenreWithTracks)SubGenres[itemPosition];

            BrowserFragment.Instance?.AppBar?.SetExpanded(false, true);

            // `LoadTracksAsync` is started here, so tracks begin loading before the song fragment
            // is shown. The wrapped fragment is pushed through the hosting activity, which must
            // implement `IFragmentNavigator`.
            var fragment = new StreamingSongFragment() { SongsTask = item.LoadTracksAsync() };
            var withTitleFragment = new WithTitleFragment() { Fragment = fragment, Title = item.GetTitle() };

            ((IFragmentNavigator)Activity).PushFragment(withTitleFragment);
        }
    }
}

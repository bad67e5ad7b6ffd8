/*
 * Shared base for the album detail screens. OnCreateView inflates one album-detail layout, stores
 * the header views, cover, play button and track list in protected fields, and wires the back
 * button, the app bar offset and the more button. Subclasses call the base first and then fill
 * these fields with album data. They also supply ShowPopup, which the more button invokes. As the
 * collapsing app bar scrolls, the cover, title and release year fade out when it is fully
 * collapsed and fade back in when it is fully expanded.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using Conductor.Util;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.AppBar;
using Google.Android.Material.FloatingActionButton;

namespace Conductor.Fragments.Details
{
    /// <summary>
    /// Subclasses must call base.OnCreateView before touching the protected view fields, which stay
    /// null until it runs.
    /// </summary>
    public abstract class AlbumDetailsBaseFragment : Fragment
    {
        // Introduit pour avoir la même apparence pour les albums locaux et streaming
        // A la différence près que les albums locaux utilisent AlbumDetailsFragment alors que les streaming utilisent StreamingAlbumDetailFragment

        protected TextView title;
        protected TextView releaseYear;
        protected TextView artist;
        protected ImageView cover;
        protected ImageView background;
        protected ImageView favorite;
        protected FloatingActionButton playButton;
        protected RecyclerView recyclerView;
        protected AppBarLayout appBar;
        protected ImageView backButton;
        protected ImageView more;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The layout is inflated with a null parent, so the root's layout parameters are not
            // resolved against container.
            var view = inflater.Inflate(Resource.Layout.fragment_detail_album, null);

            backButton = view.FindViewById<ImageView>(Resource.Id.backButton);
            backButton.Click += (s, e) => { Activity.OnBackPressed(); };
            appBar = view.FindViewById<AppBarLayout>(Resource.Id.appbar);
            appBar.OffsetChanged += AppBar_OffsetChanged;
            cover = view.FindViewById<ImageView>(Resource.Id.albumDetail_cover);
            background = view.FindViewById<ImageView>(Resource.Id.albumDetail_background);
            title = view.FindViewById<TextView>(Resource.Id.albumDetail_title);
            releaseYear = view.FindViewById<TextView>(Resource.Id.albumDetail_subTitle);
            artist = view.FindViewById<TextView>(Resource.Id.albumDetail_artist);
            // Selected lets the artist line scroll when the layout gives it marquee ellipsizing.
            artist.Selected = true;
            favorite = view.FindViewById<ImageView>(Resource.Id.albumDetail_favorite);
            playButton = view.FindViewById<FloatingActionButton>(Resource.Id.albumDetail_playButton);
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            more = view.FindViewById<ImageView>(Resource.Id.more);
            more.Click += More_Click;
            return view;
        }

        void More_Click(object sender, EventArgs e)
        {
            ShowPopup();
        }

        private void AppBar_OffsetChanged(object sender, AppBarLayout.OffsetChangedEventArgs e)
        {
            var layout = sender as AppBarLayout;
            if (layout == null)
                return;
            var offset = e.VerticalOffset;

            // VerticalOffset is 0 when the app bar is fully expanded and reaches -TotalScrollRange
            // when fully collapsed. For example, with a range of 300, an offset of -300 gives 300
            // - 300 = 0 and hides the header. Offsets in between match neither branch, so the
            // alpha only switches at the two ends.
            if (Math.Abs(offset) - layout.TotalScrollRange == 0)
            {
                cover.Animate().Alpha(0);
                title.Animate().Alpha(0);
                releaseYear.Animate().Alpha(0);
            }
            else if (offset == 0)
            {
                cover.Animate().Alpha(1);
                title.Animate().Alpha(1);
                releaseYear.Animate().Alpha(1);
            }
        }

        /// <summary>
        /// The more button calls this, and each subclass builds the popup for its own kind of
        /// album.
        /// </summary>
        protected abstract void ShowPopup();
    }
}

/*
 * Holds a streaming artist page and two small helpers. StreamingArtistDetailFragment expects
 * Artist to be set beforehand. Its OnViewCreated runs a chain of Init steps that wire the back and
 * more buttons, load the photo and favorite icon, and fetch the bio asynchronously. It also builds
 * tabs for albums, songs and similar artists from the tasks returned by ArtistUtility.GetTasks.
 * TextViewLinkHandlerBase turns a tap on a link in a TextView into an OnLinkClick call with that
 * link's URL. AnimatorUpdateListener writes each animated integer into a view's height.
 */
using System;
using System.Collections.Generic;
using Android.Animation;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using Talvora.Core;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Utility;
using Bumptech.Glide;
using Conductor.Adapters;
using Conductor.Fragments.Details;
using Conductor.Fragments.Search;
using Conductor.Fragments.ViewTypeFragments;
using Conductor.Util;
using Google.Android.Material.AppBar;
using Google.Android.Material.Tabs;
using Java.Lang;
using Exception = System.Exception;
using Object = Java.Lang.Object;

namespace Conductor.Fragments.Details
{
    public class StreamingArtistDetailFragment : Fragment
    {
        public IStreamingArtist Artist { get; set; }
        private CoordinatorLayout layout;
        private ViewPager viewPager;
        private TabLayout tabLayout;
        /// <summary>
        /// Each entry pairs a tab page with its title. The list is filled after the adapter is
        /// constructed with it, and before the adapter is attached to the pager.
        /// </summary>
        private List<(Fragment, ICharSequence)> pages;
        private BaseViewPagerAdapter adapter;
        private ImageView more;
        private Button expandDescription;
        private AppBarLayout appBar;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_detail_artist, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // With no Artist, OnViewCreated returns before any Init step, so the layout stays
            // unbound and its buttons do nothing.
            if (Artist == null)
                return;

            // InitTitle is async void, so it returns at its first await and the later Init steps
            // run while the bio is still loading.
            InitAppBar(view);
            InitBackButton(view);
            InitArtistImage(view);
            InitTitle(view);
            InitFavorite(view);
            InitTabs(view);
            InitMore(view);
        }

        private void InitAppBar(View view)
        {
            layout = view.FindViewById<CoordinatorLayout>(Resource.Id.artistDetail_coordinatorLayout);
            appBar = view.FindViewById<AppBarLayout>(Resource.Id.appbar);
        }
        private void InitMore(View view)
        {
            more = view.FindViewById<ImageView>(Resource.Id.more);
            more.Click += More_Click;
        }

        void More_Click(object sender, EventArgs e)
        {
            if (Artist == null)
                return;

            var popup = ContentPopupFragment.NewInstance;
            popup.Item = Artist;
            popup.Show(this.ParentFragmentManager.BeginTransaction(), "ArtistFragmentBottomSheet");
        }

        private void InitBackButton(View view)
        {
            var backButton = view.FindViewById<ImageView>(Resource.Id.backButton);
            backButton.Click += (s, e) => { Activity.OnBackPressed(); };
        }
        private void InitTabs(View view)
        {
            var hitAlbumString = GetTextFormatted(Resource.String.str_hitAlbums);
            GetTextFormatted(Resource.String.str_includedAlbums);
            var includedSong = GetTextFormatted(Resource.String.str_includedInAlbum);
            var similarArtist = GetTextFormatted(Resource.String.str_similarArtists);
            pages = new List<(Fragment, ICharSequence)>();
            adapter = new BaseViewPagerAdapter(pages, ChildFragmentManager);
            // The album tab is always added. The song and similar-artist tabs appear only when
            // their task is non-null, so the pager has one to three pages.
            var (albumTask, songTask, artistTask) = ArtistUtility.GetTasks(Artist);
            pages.Add((new StreamingAlbumFragment { AlbumsTask = albumTask }, hitAlbumString));
            if (songTask != null)
                pages.Add((new StreamingSongFragment { SongsTask = songTask }, includedSong));

            if (artistTask != null)
                pages.Add((new StreamingArtistFragment { ArtistsTask = artistTask }, similarArtist));

            viewPager = view.FindViewById<ViewPager>(Resource.Id.container);
            viewPager.Adapter = adapter;
            tabLayout = view.FindViewById<TabLayout>(Resource.Id.tabLayout);
            // SetupWithViewPager builds the tabs from the adapter's page titles, so it has to
            // follow the adapter assignment.
            tabLayout.SetupWithViewPager(viewPager);
        }
        private async void InitTitle(View view)
        {
            var title = view.FindViewById<TextView>(Resource.Id.artistDetail_title);
            var shortDescription = view.FindViewById<TextView>(Resource.Id.artistDetail_shortDescription);
            expandDescription = view.FindViewById<Button>(Resource.Id.artistDetail_showFullDescription);
            expandDescription.Click += ExpandDescription_Click;
            title.Text = Artist.ArtistName;
            // The await resumes on the calling context before the views below are updated. A null
            // or empty bio hides both the summary and the expand button.
            var description = await ArtistUtility.LoadBio(Artist);
            if (string.IsNullOrEmpty(description))
            {
                shortDescription.Visibility = ViewStates.Gone;
                expandDescription.Visibility = ViewStates.Gone;
            }
            else
                shortDescription.TextFormatted = Html.FromHtml(description, FromHtmlOptions.ModeLegacy);
        }

        private void ExpandDescription_Click(object sender, EventArgs e)
        {
            // The full description opens as a new fragment, wrapped with a title, through the
            // activity's IFragmentNavigator. If the activity does not implement that interface,
            // the tap does nothing.
            var descriptionFragment = new DescriptionFragment
            {
                Artist = Artist
            };
            (Activity as IFragmentNavigator)?.PushFragment(new WithTitleFragment
            {
                Title = SummaryUtility.GetTitle(Artist),
                Fragment = descriptionFragment
            });
        }

        private void InitFavorite(View view)
        {
            var favorite = view.FindViewById<ImageView>(Resource.Id.artistDetail_favorite);
            favorite.Click += OnFavoriteClicked;
            // The icon depends on both the artist's streaming service and its current favorite
            // state.
            Glide.With(this).Load(ResourceHelper.GetStreamingFavoriteIcon(Artist.ServiceType, Artist.IsFavorite)).Into(favorite);
        }

        private void InitArtistImage(View view)
        {
            var image = view.FindViewById<ImageView>(Resource.Id.artistDetail_artistPhoto);
            var url = Artist.ImageUrlForLargeSize;
            // A null or empty large-image URL falls back to the default album image instead of a
            // Glide load.
            if (string.IsNullOrEmpty(url))
            {
                CoverUtil.SetDefaultAlbumImage(image);
                return;
            }
            GlideUtility.CrossFade(Glide.With(this).Load(url)).Into(image);
        }

        private void OnFavoriteClicked(object sender, EventArgs e)
        {
            var imageView = sender as ImageView;
            // The new state is computed from IsFavorite and stored with SetFavorite. The icon is
            // then chosen from that computed value, not by reading IsFavorite again.
            var favorite = !Artist.IsFavorite;
            Artist.SetFavorite(favorite);
            Glide.With(this).Load(ResourceHelper.GetStreamingFavoriteIcon(Artist.ServiceType, favorite)).Into(imageView);
        }
    }

    /// <summary>
    /// Subclasses decide what a link tap does by overriding OnLinkClick, which receives the URL of
    /// the first URLSpan under the tap.
    /// </summary>
    abstract class TextViewLinkHandlerBase : LinkMovementMethod
    {
        public abstract void OnLinkClick(string url);

        public override bool OnTouchEvent(TextView widget, ISpannable buffer, MotionEvent e)
        {
            // Only the finger-up event is handled here; down and move events keep the default link
            // behavior.
            if (e.Action != MotionEventActions.Up)
            {
                return base.OnTouchEvent(widget, buffer, e);
            }

            var x = (int)e.GetX();
            var y = (int)e.GetY();

            // Touch coordinates are relative to the view, so subtracting the padding and adding
            // the scroll converts them to text-layout coordinates. For example, a tap at y=120
            // with top padding 20 and scroll 50 lands at layout y 150.
            x -= widget.TotalPaddingLeft;
            y -= widget.TotalPaddingTop;

            x += widget.ScrollX;
            y += widget.ScrollY;

            var layout = widget.Layout;
            var line = layout.GetLineForVertical(y);
            // The line is found from y, and then the character offset within that line from x; the
            // spans covering that single offset are the ones tapped.
            var off = layout.GetOffsetForHorizontal(line, x);
            var link = new List<URLSpan>();
            var classReference = Class.FromType(typeof(URLSpan));
            foreach (var span in buffer.GetSpans(off, off, classReference))
            {
                link.Add(span as URLSpan);
            }

            // When no link is at the offset nothing is called, but true is still returned, so the
            // up event counts as handled.
            if (link.Count != 0)
            {
                OnLinkClick(link[0].URL);
            }

            return true;
        }
    }

    /// <summary>
    /// View has to be set before the first update, since it is used without a null check. The
    /// animated value is cast to int and used as a height.
    /// </summary>
    class AnimatorUpdateListener : Object, ValueAnimator.IAnimatorUpdateListener
    {
        public View View { get; set; }
        public void OnAnimationUpdate(ValueAnimator animation)
        {
            var value = (int)animation.AnimatedValue;

            // The layout parameters are assigned back to the view, not only changed in place, so
            // the view is asked to lay out again with the new height.
            var layoutParams = View.LayoutParameters;
            layoutParams.Height = value;
            View.LayoutParameters = layoutParams;
        }
    }
}

/*
 * Shows a streaming album in the shared album layout. OnCreateView lets the base create the views,
 * then fills the header, favorite icon and cover art from Album. OnViewCreated loads the first
 * page of tracks behind a dialog and binds them through a StreamingSongAdapter. Songs is the
 * adapter's list, and _tracks is the paged source behind it. When the list is scrolled to its end,
 * OnScrolledToEnd appends a null row as a loading indicator, fetches the next page, removes the
 * placeholder and appends the new tracks.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Talvora.Core;
using Talvora.Core.Contents.Streaming;
using Bumptech.Glide;
using Conductor.Adapters;
using Conductor.Util;
using System.Collections.Generic;
using System.Linq;
using AndroidX.Fragment.App;

namespace Conductor.Fragments.Details
{
    public class StreamingAlbumDetailFragment : AlbumDetailsBaseFragment
    {
        public IStreamingAlbum Album { get; set; }
        public List<IStreamingTrack> Songs { get; set; }
        private IStreamingObjectCollection<IStreamingTrack> _tracks;
        private RecyclerView.Adapter _adapter;
        private bool _isLoading;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            // A null Album returns the bare layout: no handlers are attached, and OnViewCreated
            // loads nothing.
            if (Album == null)
                return view;

            artist.Selected = true;
            Glide.With(this).Load(ResourceHelper.GetStreamingFavoriteIcon(Album.ServiceType, Album.IsFavorite)).Into(favorite);
            favorite.Click += OnFavoriteClicked;
            playButton.Click += PlayButton_Click;
            title.Text = Album.AlbumTitle;
            title.Selected = true;
            releaseYear.Text = Album.ReleaseYear.ToString();
            artist.Text = Album.AlbumArtistName;
            var imageUrl = Album.ImageUrlForLargeSize;
            // A null URL makes one random default cover serve as both the cover and the blurred
            // background.
            if (imageUrl != null)
            {
                GlideUtility.CrossFade(GlideUtility.Placeholder(Glide.With(this).Load(imageUrl), false)).Into(cover);
                GlideUtility.Blur(GlideUtility.CrossFade(Glide.With(this).Load(imageUrl))).Into(background);
            }
            else
            {
                var requestManager = Glide.With(this).Load(CoverUtil.GetRandomAlbumCover());
                requestManager.Into(cover);
                GlideUtility.Blur(requestManager).Into(background);
            }

            recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            recyclerView.SetItemAnimator(new DefaultItemAnimator());

            return view;
        }

        private void OnFavoriteClicked(object sender, System.EventArgs e)
        {
            var imageView = sender as ImageView;
            var favorite = !Album.IsFavorite;
            Album.SetFavorite(favorite);
            Glide.With(this).Load(ResourceHelper.GetStreamingFavoriteIcon(Album.ServiceType, favorite)).Into(imageView);
        }
        private async void PlayButton_Click(object sender, System.EventArgs e)
        {
            if (Album == null)
                return;

            var controller = TalvoraHelper.CurrentTalvora?.Controller;
            if (controller == null)
                return;

            // The paged collection goes to the controller through the same background-with-dialog
            // helper as the initial load.
            await ActivityHelper.RunOnBackgroundWithDialog(Context, controller.AddRangeAsync(_tracks));
        }
        /// <summary>
        /// This is async void: it returns at the await, and the list stays empty until the first
        /// page arrives.
        /// </summary>
        public override async void OnViewCreated(Android.Views.View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            if (Album != null)
            {
                _tracks = await ActivityHelper.RunOnBackgroundWithDialog(Context, Album.LoadSongsAsync());
                // ToList copies the loaded tracks into a separate list. Later pages are appended
                // to it by hand in OnScrolledToEnd, so Songs and _tracks must stay in step.
                Songs = _tracks.ToList();
                _adapter = new StreamingSongAdapter(Songs, recyclerView, ParentFragmentManager, true);
                // EndOfScrollListener is given OnScrolledToEnd as its callback.
                recyclerView.AddOnScrollListener(new EndOfScrollListener(OnScrolledToEnd));
                recyclerView.SetAdapter(_adapter);
            }
        }

        protected override void ShowPopup()
        {
            if (Album == null)
                return;

            var popup = ContentPopupFragment.NewInstance;
            popup.Item = Album;
            popup.Show(this.ParentFragmentManager.BeginTransaction(), "AlbumFragmentBottomSheet");
        }

        private async void OnScrolledToEnd()
        {
            // _isLoading stops overlapping scroll events from starting a second page load while
            // one is awaiting. It is cleared on both normal exit paths, including the early return
            // below.
            if (_isLoading)
                return;
            _isLoading = true;
            if (_tracks == null || _tracks.FullyLoaded)
            {
                _isLoading = false;
                return;
            }

            // Taille actuelle
            var index = _tracks.CountForLoadedItems;
            // Ajoute null pour avoir la progress bar en affichage
            Songs.Add(null);
            // The placeholder goes in at index, the current loaded count. For example, with 50
            // tracks loaded it sits at position 50; after a 25-track page it is removed, and
            // positions 50 to 74 are inserted.
            _adapter.NotifyItemInserted(index);

            // Charge la suite
            await _tracks.LoadNextAsync();
            // The size of the new page is how much the loaded count grew, measured against the
            // count taken before the load.
            var loadedSize = _tracks.CountForLoadedItems - index;

            // Supprime la progress bar et notifie le adapter
            Songs.RemoveAt(index);
            // The placeholder is removed and reported before the new rows are inserted at the same
            // index, so the adapter's positions keep matching Songs.
            _adapter.NotifyItemRemoved(index);

            // Ajoute les nouveaux tracks chargés
            var newDatas = _tracks.GetRange(index, loadedSize);
            Songs.AddRange(newDatas);
            _adapter.NotifyItemRangeInserted(index, loadedSize);

            _isLoading = false;
        }
    }
}

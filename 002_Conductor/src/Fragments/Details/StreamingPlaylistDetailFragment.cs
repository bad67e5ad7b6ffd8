/*
 * Shows a streaming playlist's details on the album-details layout, with the cover and title
 * hidden and the artist and release-year text views reused for the playlist name and description.
 * After the view is created, the description, background image, edit, play and favorite controls
 * are set up, and the tracks are loaded into a list. The first page of tracks is loaded behind a
 * dialog into `_tracks`, and copied into `Songs`, which backs the adapter. Scrolling to the end
 * loads further pages into `_tracks` and appends them to `Songs` with a temporary null row shown
 * while loading.
 */
using System.Linq;

using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.CoordinatorLayout.Widget;
using AndroidX.RecyclerView.Widget;

using Talvora.Core;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Player;

using Bumptech.Glide;

using Conductor.Adapters;
using Conductor.Util;

using System;
using System.Collections.Generic;

namespace Conductor.Fragments.Details
{
	public class StreamingPlaylistDetailFragment : AlbumDetailsBaseFragment
    {
        ImageView edit;

        public IStreamingPlaylist Playlist { get; set; }
        public List<IStreamingTrack> Songs { get; set; }

        #region override
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            // The release-year view is left-aligned because it holds the playlist description
            // here.
            cover.Visibility = ViewStates.Gone;
            title.Visibility = ViewStates.Gone;
            releaseYear.Gravity = GravityFlags.Start;

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Without a playlist nothing else is wired: no handlers, image or track list.
            if (Playlist == null)
                return;

            artist.Text = Playlist.Name;

            InitDescription();

            var url = Playlist.ImageUrlForLargeSize;

            if (url != null && !string.IsNullOrEmpty(url))
                GlideUtility.Blur(GlideUtility.CrossFade(Glide.With(this).Load(url))).Into(background);
            else
                CoverUtil.SetDefaultAlbumImage(background);

            edit = view.FindViewById<ImageView>(Resource.Id.Edit);
            edit.Visibility = Playlist.IsEditable ? ViewStates.Visible : ViewStates.Gone;
            edit.Click += Edit_Click;

            playButton.Click += PlayButton_Click;

            if (Playlist.IsFavoritable())
                Glide.With(this).Load(ResourceHelper.GetStreamingFavoriteIcon(Playlist.ServiceType, Playlist.IsFavorite)).Into(favorite);
            else
                favorite.Visibility = ViewStates.Gone;

            favorite.Click += OnFavoriteClicked;

            InitAdapter();
        }
        #endregion

        #region Init
        async void InitDescription()
        {
            // Only Apple playlists load a description, and Qobuz playlists load their songs first.
            // The description text is set after either await, or at once for other services.
            if (Playlist.ServiceType == ContentType.Apple)
                await Playlist.LoadDescriptionAsync();
            else if (Playlist.ServiceType == ContentType.Qobuz)
                await Playlist.LoadSongsAsync();


            releaseYear.Selected = true;
            releaseYear.Text = Playlist.Description;
        }

        IStreamingObjectCollection<IStreamingTrack> _tracks;
        RecyclerView.Adapter _adapter;
        bool _isLoading;

        async void InitAdapter()
        {
            // `_tracks` stays null until this await finishes; the play and scroll handlers read
            // it.
            _tracks = await ActivityHelper.RunOnBackgroundWithDialog(Context, Playlist.LoadSongsAsync());
            Songs = _tracks.ToList();

            _adapter = new StreamingSongAdapter(Songs, recyclerView, ParentFragmentManager, false);
            // Each time the list is scrolled to its end, `OnScrolledToEnd` runs and appends the
            // next page.
            recyclerView.AddOnScrollListener(new EndOfScrollListener(OnScrolledToEnd));
            recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            recyclerView.SetItemAnimator(new DefaultItemAnimator());
            recyclerView.SetAdapter(_adapter);
        }
        #endregion

        #region Click Events
        async void Edit_Click(object sender, EventArgs e)
        {
            if (Playlist == null || !Playlist.IsEditable)
                return;
            
            // The edit button deletes the playlist after the user confirms, then leaves this
            // screen by popping the back stack.
            var result = await DialogBuilder.ShowOkayCancelDialog(Context, Resource.String.delete_playlist_title, Resource.String.delete_playlist_sub);

            if (!result)
                return;

            await Playlist.DeleteAsync();
            ParentFragmentManager.PopBackStackImmediate();
        }

        async void PlayButton_Click(object sender, EventArgs e)
        {
            if (Playlist == null)
                return;

            var controller = TalvoraHelper.CurrentTalvora?.Controller;

            if (controller == null) return;

            await ActivityHelper.RunOnBackgroundWithDialog(Context, controller.AddRangeAsync(_tracks));
        }

        void OnFavoriteClicked(object sender, EventArgs e)
        {
            var imageview = (ImageView)sender;

            // The new state is the inverse of the playlist's current flag, and the icon is
            // reloaded on the clicked view to match it.
            var favorite = !Playlist.IsFavorite;

            Playlist.SetFavorite(favorite);
            Glide.With(this).Load(ResourceHelper.GetStreamingFavoriteIcon(Playlist.ServiceType, favorite)).Into(imageview);
        }
        #endregion

        protected override void ShowPopup()
        {
            if (Playlist == null)
                return;

            var fragment = ContentPopupFragment.NewInstance;
            fragment.Item = Playlist;
            fragment.Show(ParentFragmentManager.BeginTransaction(), "PlaylistFragmentBottomSheet");
        }

        async void OnScrolledToEnd()
        {
            // `_isLoading` keeps overlapping scroll events from loading the same page twice. It is
            // reset on every exit path.
            if (_isLoading) return;

            _isLoading = true;

            if (_tracks == null || _tracks.FullyLoaded)
            {
                _isLoading = false;
                return;
            }

            // Relies on `Songs` holding exactly the loaded items, so their count is also the index
            // of the first new row. For example, with 50 loaded, a null row is added at 50 as a
            // loading placeholder. After the next page brings the total to 100, `count` is 50; row
            // 50 is removed and items 50 through 99 are inserted there.
            var index = _tracks.CountForLoadedItems;
            Songs.Add(null);
            _adapter.NotifyItemInserted(index);


            await _tracks.LoadNextAsync();

            var count = _tracks.CountForLoadedItems - index;
            Songs.RemoveAt(index);
            _adapter.NotifyItemRemoved(index);

            var newTracks = _tracks.GetRange(index, count);
            Songs.AddRange(newTracks);
            _adapter.NotifyItemRangeInserted(index, count);

            _isLoading = false;
        }
    }
}

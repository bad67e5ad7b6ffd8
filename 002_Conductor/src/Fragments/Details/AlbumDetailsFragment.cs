/*
 * Shows a local library album. Once the base views exist, OnViewCreated fills the header from
 * Album, loads the cover art with Glide and binds Album.Songs to a SongAdapter. Every click
 * handler indexes into the tracks list captured there, using the clicked row's adapter position. A
 * row tap adds that song to the playback controller, and a cover tap adds it with AppendNext. The
 * row's more button opens a bottom sheet for the song, and the play button adds the whole album
 * behind a dialog.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using Talvora.Core;
using Talvora.Core.Player;
using Bumptech.Glide;
using Conductor.Adapters;
using Conductor.Util;
using AndroidX.RecyclerView.Widget;

namespace Conductor.Fragments.Details
{
    class AlbumDetailsFragment : AlbumDetailsBaseFragment
    {
        /// <summary>
        /// This must be assigned before the view is created; when it is null the screen keeps its
        /// empty layout.
        /// </summary>
        public IAlbumFromDB Album { get; set; }
        private IReadOnlyList<ISongFromDB> tracks;
        private SongAdapter adapter;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Without an album, none of the handlers below are attached, so the play button and
            // the list do nothing.
            if (Album == null)
                return;

            artist.Selected = true;
            playButton.Click += PlayButton_Click;

            // show the data
            title.Text = Album.AlbumTitle;
            title.Selected = true;
            // LoadSongs is called before Album.Songs is read further down to build the adapter.
            Album.LoadSongs();
            // A year of 0 clears the text rather than showing "0".
            releaseYear.Text = Album.ReleaseYear == 0 ? null : $"{Album.ReleaseYear}";
            artist.Text = Album.AlbumArtistName;

            // FrontCover is used only when it is a byte array; any other value, null included,
            // falls through to a random default cover.
            byte[] coverBytes = Album.FrontCover as byte[];
            if (coverBytes != null)
            {
                GlideUtility.CrossFade(
                    GlideUtility.Placeholder(Glide.With(this)
                        .Load(coverBytes), false))
                    .Into(cover);
                // The same bytes are loaded a second time, blurred, as the header background.
                GlideUtility.Blur(GlideUtility.CrossFade(Glide.With(this).Load(coverBytes))).Into(this.background);
            }
            else
            {
                // A single request for a random default image feeds both the cover and, blurred,
                // the background.
                var requestManager = Glide.With(this).Load(CoverUtil.GetRandomAlbumCover());
                requestManager.Into(cover);
                GlideUtility.Blur(requestManager).Into(background);
            }

            recyclerView.SetLayoutManager(new LinearLayoutManager(this.Context));
            recyclerView.SetItemAnimator(new DefaultItemAnimator());

            tracks = Album.Songs;
            adapter = new SongAdapter(tracks, 0, true);
            // All three row events arrive with the row view as sender, and each handler turns it
            // back into an index into tracks.
            adapter.ItemClick += Item_Click;
            adapter.MoreClick += More_Click;
            adapter.CoverClick += Cover_Click;
            recyclerView.SetAdapter(adapter);
        }
        protected override void ShowPopup()
        {
            if (Album == null)
                return;

            var popup = ContentPopupFragment.NewInstance;
            popup.Item = Album;
            popup.Show(this.ParentFragmentManager.BeginTransaction(), "AlbumFragmentBottomSheet");
        }
        private async void Item_Click(object sender, EventArgs e)
        {
            var talvora = TalvoraHelper.CurrentTalvora;
            // When there is no current instance or no controller, the tap silently does nothing.
            if (talvora == null)
                return;
            var controller = talvora.Controller;
            if (controller == null)
                return;
            // The sender is the row view, and its adapter position indexes tracks; for example,
            // the third row gives 2 and so tracks[2].
            var position = recyclerView.GetChildAdapterPosition((View)sender);
            var item = tracks[position];
            await controller.AddAsync(item);
        }
        private void More_Click(object sender, EventArgs e)
        {
            var position = recyclerView.GetChildAdapterPosition((View)sender);
            var song = tracks[position];

            var popup = ContentPopupFragment.NewInstance;
            popup.Item = song;
            popup.Show(this.ParentFragmentManager.BeginTransaction(), "SongFragmentBottomSheet");
        }
        private void Cover_Click(object sender, EventArgs e)
        {
            var talvora = TalvoraHelper.CurrentTalvora;
            if (talvora == null)
                return;
            var controller = talvora.Controller;
            if (controller == null)
                return;
            var position = recyclerView.GetChildAdapterPosition((View)sender);
            var item = tracks[position];
            // This is the same lookup as a row tap, but the song is added with
            // OptionForAddPosition.AppendNext and the call is not awaited.
            controller.AddAsync(item, OptionForAddPosition.AppendNext);
        }
        private async void PlayButton_Click(object sender, EventArgs e)
        {
            if (Album == null)
                return;

            var controller = TalvoraHelper.CurrentTalvora?.Controller;
            if (controller == null)
                return;

            // AddRangeAsync is started here, and its task is handed to RunOnBackgroundWithDialog,
            // whose result the await waits on.
            await ActivityHelper.RunOnBackgroundWithDialog(Context, controller.AddRangeAsync(tracks));
        }
    }
}

/*
 * Shows a page of streaming tracks in a RecyclerView and handles the taps on them. GetItemViewType
 * gives a progress row for each null slot and a track row otherwise. OnCreateViewHolder wires each
 * track row's taps once. Every handler then looks up its track again from the row's current
 * adapter position through TrackOf, so a recycled row acts on the track it shows now. The playback
 * handlers stop without doing anything when there is no track, no current player controller, or
 * the track cannot be played.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Player;
using Conductor.Fragments;
using Conductor.Util;
using Conductor.ViewHolders;

namespace Conductor.Adapters
{
    /// <summary>
    /// Streaming track rows; a null entry is a page still loading and shows a progress row. The
    /// adapter handles its own taps: a row queues the track, the cover (or number) queues it after
    /// the current song, More opens the track's sheet. With removable, the rows drop the cover,
    /// which is the same for every track of an album, and show the track's number instead.
    /// </summary>
    class StreamingSongAdapter : StreamingAdapter
    {
        protected readonly IReadOnlyList<IStreamingTrack> songs;
        private readonly RecyclerView recyclerView;
        private readonly FragmentManager fragmentManager;
        private readonly bool removable;

        public StreamingSongAdapter(IReadOnlyList<IStreamingTrack> songs, RecyclerView recyclerView, FragmentManager fragmentManager, bool removable)
        {
            this.songs = songs;
            this.recyclerView = recyclerView;
            this.fragmentManager = fragmentManager;
            this.removable = removable;
        }

        public override int ItemCount => songs.Count;

        public override int GetItemViewType(int position)
        {
            // ElementAtOrDefault gives null both for a loading slot and for a position past the
            // end, so either case becomes a progress row.
            return songs.ElementAtOrDefault(position) != null ? (int)ViewType.Item : (int)ViewType.Loading;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is StreamingSongViewHolder viewHolder)
            {
                var track = songs[position];

                viewHolder.Title.Text = track.Title;
                viewHolder.Detail.Text = track.ArtistName;
                viewHolder.ExtraImage.Visibility = ViewStates.Gone;

                var cover = viewHolder.Cover;
                // Both visibilities are set on every bind because rows are recycled; Invisible
                // rather than Gone keeps the cover's space, so titles line up in both modes.
                cover.Visibility = removable ? ViewStates.Invisible : ViewStates.Visible;
                viewHolder.TrackIndex.Visibility = removable ? ViewStates.Visible : ViewStates.Invisible;

                if (removable)
                {
                    // The number is one-based: position 0 shows 1.
                    viewHolder.TrackIndex.Text = $"{position + 1}";
                }
                else if (track.ImageUrl is string url)
                {
                    GlideUtility.CrossFade(GlideUtility.Placeholder(Glide.With(cover).Load(url))).Into(cover);
                }
                else
                {
                    CoverUtil.SetDefaultAlbumImage(cover);
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType != (int)ViewType.Item)
            {
                var loading = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_loading, parent, false);
                return new LoadingViewHolder(loading);
            }

            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_streaming_song, parent, false);
            var viewHolder = new StreamingSongViewHolder(view);

            // Each tap reports the row view, whose position the list knows.
            var itemView = viewHolder.ItemView;
            itemView.Click += (s, e) => OnItemClick(itemView, e);
            viewHolder.More.Click += (s, e) => OnMoreClick(itemView, e);
            viewHolder.Cover.Click += (s, e) => OnCoverClick(itemView, e);
            // In removable rows the number takes the cover's place, so a tap on it does the same
            // thing as a tap on the cover.
            viewHolder.TrackIndex.Click += (s, e) => OnCoverClick(itemView, e);

            return viewHolder;
        }

        protected virtual async void OnItemClick(View itemView, EventArgs e)
        {
            var track = TrackOf(itemView);
            var controller = TalvoraHelper.CurrentTalvora?.Controller;
            if (track == null || controller == null || !track.CanBePlayed(itemView.Context))
                return;

            // Adds the track at the default position, with a progress dialog shown until the add
            // finishes.
            await ActivityHelper.RunOnBackgroundWithDialog(itemView.Context, controller.AddAsync(track));
        }

        protected virtual void OnCoverClick(View itemView, EventArgs e)
        {
            var track = TrackOf(itemView);
            var controller = TalvoraHelper.CurrentTalvora?.Controller;
            if (track == null || controller == null || !track.CanBePlayed(itemView.Context))
                return;

            // Queues the track after the current song without a dialog; the call is started and
            // not awaited, so the tap returns at once.
            controller.AddAsync(track, OptionForAddPosition.Next);
        }

        protected virtual void OnMoreClick(View itemView, EventArgs e)
        {
            var track = TrackOf(itemView);
            if (track != null)
                ContentPopupFragment.Show(track, fragmentManager, "StreamingSongAdapterBottomSheet");
        }

        private IStreamingTrack TrackOf(View itemView)
        {
            // GetChildAdapterPosition returns -1 for a row no longer in the adapter, and
            // ElementAtOrDefault turns that into null, which every caller checks.
            return songs.ElementAtOrDefault(recyclerView.GetChildAdapterPosition(itemView));
        }
    }
}

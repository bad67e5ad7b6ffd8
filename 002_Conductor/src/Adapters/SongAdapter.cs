/*
 * Shows a list of ISongFromDB entries as item_song rows in a RecyclerView and reports taps on a
 * row, its More button, its cover or its track number through three events. OnCreateViewHolder
 * builds each row once, wires its clicks and sets its width. OnBindViewHolder then fills the row
 * for a position, showing either the album cover or the track number depending on the flag passed
 * to the constructor. Songs can be replaced through its setter, and ItemCount reads it on each
 * call, so a null list shows no rows.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Talvora.Core;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Utility;
using Conductor.Util;
using Conductor.ViewHolders;

namespace Conductor.Adapters
{
    class SongAdapter : RecyclerView.Adapter, ISectionTitleProvider
    {
        public enum Usage
        {
            LocalSong,
            AlbumTrack
        }

        public IReadOnlyList<ISongFromDB> Songs { get; set; }

        public event EventHandler ItemClick;
        public event EventHandler MoreClick;
        public event EventHandler CoverClick;

        readonly int rightMargin;
        readonly bool showTrackIndex;

        public SongAdapter(IReadOnlyList<ISongFromDB> songs, int rightMargin = 0, bool showTrackIndex = false)
        {
            Songs = songs;
            this.rightMargin = rightMargin;
            this.showTrackIndex = showTrackIndex;
        }

        public override int ItemCount 
        {
            get => Songs?.Count ?? 0;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is SongViewHolder viewHolder)
            {
                OnBindSongViewHolder(viewHolder, Songs[position]);
            }
        }

        protected void OnBindSongViewHolder(SongViewHolder holder, ISongFromDB song)
        {
            holder.Title.Text = song.Title;
            holder.Detail.Text = ArtistUtility.GetArtistNameWithDuration(song);

            var cover = holder.Cover;
            var trackIndex = holder.TrackIndex;

            // Cover and track number share one slot, and exactly one of them is visible; Invisible
            // rather than Gone keeps the hidden view's space in the layout.
            cover.Visibility = showTrackIndex ? ViewStates.Invisible : ViewStates.Visible;
            trackIndex.Visibility = showTrackIndex ? ViewStates.Visible : ViewStates.Invisible;

            if (showTrackIndex)
            {
                // The disc number is prefixed only from disc 2 on: disc 1 track 5 shows "5", and
                // disc 2 track 5 shows "2-5".
                trackIndex.Text = song.DiscIndex >= 2 ? $"{song.DiscIndex}-{song.TrackIndex}" : $"{song.TrackIndex}";
            }
            else
            {
                CoverUtil.SetAlbumImage(cover, song);
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_song, parent, false);
            view.Selected = true;
            var viewHolder = new SongViewHolder(view);

            var itemView = viewHolder.ItemView;
            itemView.Click += (s, e) => ItemClick?.Invoke(s, e);
            // More, cover and track-number clicks pass the row's item view as sender instead of
            // the tapped child, so every handler receives the row itself.
            viewHolder.More.Click += (s, e) => MoreClick?.Invoke(itemView, e);
            viewHolder.Cover.Click += (s, e) => CoverClick?.Invoke(itemView, e);
            viewHolder.TrackIndex.Click += (s, e) => CoverClick?.Invoke(itemView, e);

            var layoutParam = view.LayoutParameters;
            // The row is as wide as the window's decor view less rightMargin, e.g. 1080 − 48 =
            // 1032 pixels.
            layoutParam.Width = MainActivity.Instance.Window.DecorView.Width - rightMargin;
            view.LayoutParameters = layoutParam;

            return viewHolder;
        }

        public string getSectionTitle(int position)
        {
            // Returns the song's Key in upper case, e.g. "b" gives "B".
            return Songs[position].Key.ToUpper();
        }
    }
}

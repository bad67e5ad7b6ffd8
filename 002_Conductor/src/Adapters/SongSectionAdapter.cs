/*
 * Shows a flat list of SongWithSection entries in which header entries and song entries are mixed,
 * using item_album_disc_header for headers and item_song for songs. GetItemViewType picks the
 * layout from IsHeader, OnCreateViewHolder builds and wires the matching holder, and
 * OnBindViewHolder fills it. A header takes its cover image from the entry right after it. A song
 * entry whose IsVisible is false is collapsed to zero size rather than removed, so positions in
 * Songs do not shift. The three click handlers are settable delegate properties rather than
 * events, so assigning one replaces any handler set before.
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
    class SongSectionAdapter : RecyclerView.Adapter
    {
        enum Type
        {
            Header,
            Item
        }

        public IList<SongWithSection> Songs { get; set; }

        public override int ItemCount 
        {
            get => Songs?.Count ?? 0;
        }

        public EventHandler ItemClick { get; set; }
        public EventHandler MoreClick { get; set; }
        public EventHandler CoverClick { get; set; }

        readonly int rightMargin;
        readonly bool showTrackIndex;

        public SongSectionAdapter(IList<SongWithSection> songsWithSection, int rightMargin = 0, bool showTrackIndex = false)
        {
            Songs = songsWithSection;
            this.rightMargin = rightMargin;
            this.showTrackIndex = showTrackIndex;
        }

        public override int GetItemViewType(int position)
        {
            // Header maps to view type 0 and Item to 1; OnCreateViewHolder compares against the
            // same values.
            if (Songs[position].IsHeader)
            {
                return (int)Type.Header;
            }
            else
            {
                return (int)Type.Item;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == (int)Type.Header)
            {
                var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_album_disc_header, parent, false);

                var viewHolder = new HeaderViewHolder(view);

                // A header reports only its More button, with the header's item view as sender.
                viewHolder.More.Click += (s, e) => MoreClick?.Invoke(viewHolder.ItemView, e);

                return viewHolder;
            }
            else if (viewType == (int)Type.Item)
            {
                var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_song, parent, false);
                view.Selected = true;
                var viewHolder = new SongViewHolder(view);

                var itemView = viewHolder.ItemView;
                itemView.Click += (s, e) => ItemClick?.Invoke(s, e);
                // More, cover and track-number clicks pass the row's item view as sender, so every
                // handler receives the row and not the tapped child.
                viewHolder.More.Click += (s, e) => MoreClick?.Invoke(itemView, e);
                viewHolder.Cover.Click += (s, e) => CoverClick?.Invoke(itemView, e);
                viewHolder.TrackIndex.Click += (s, e) => CoverClick?.Invoke(itemView, e);

                var layoutParam = view.LayoutParameters;
                // The row is set to the decor view width less rightMargin, e.g. 1080 − 48 = 1032
                // pixels.
                layoutParam.Width = MainActivity.Instance.Window.DecorView.Width - rightMargin;
                view.LayoutParameters = layoutParam;

                return viewHolder;
            }

            return null;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is HeaderViewHolder headerViewHolder)
            {
                // The cover is loaded from the entry right after the header. When the header is
                // the last entry, no cover is set on this bind.
                if (Songs.Count > position + 1)
                {
                    var song = Songs[position + 1].Song;
                    var cover = headerViewHolder.Cover;

                    cover.Visibility = ViewStates.Visible;

                    CoverUtil.SetAlbumImage(cover, song);
                }
                
                var item = Songs[position];
                headerViewHolder.Header.Text = item.Section;
            }
            else if (holder is SongViewHolder viewHolder)
            {
                var song = Songs[position];
                var track = song.Song;
                var itemView = viewHolder.ItemView;

                if (song.IsVisible)
                {
                    // Converts 54 dp to pixels and truncates the result: a density of 2.75 gives
                    // 148.5, so the row is 148 px high.
                    int itemHeight = (int)(MainActivity.Instance.Resources.DisplayMetrics.Density * 54);
                    itemView.Visibility = ViewStates.Visible;
                    itemView.LayoutParameters = new RecyclerView.LayoutParams(ViewGroup.LayoutParams.MatchParent, itemHeight);
                }
                else
                {
                    itemView.Visibility = ViewStates.Gone;
                    // A hidden entry gets Gone visibility and zero-by-zero layout params, so its
                    // row takes no space but keeps its position in Songs.
                    itemView.LayoutParameters = new RecyclerView.LayoutParams(0 ,0);

                }
                viewHolder.Title.Text = track.Title;
                viewHolder.Detail.Text = ArtistUtility.GetArtistNameWithDuration(track);

                var cover = viewHolder.Cover;
                var trackIndex = viewHolder.TrackIndex;

                cover.Visibility = showTrackIndex ? ViewStates.Invisible : ViewStates.Visible;
                trackIndex.Visibility = showTrackIndex ? ViewStates.Visible : ViewStates.Invisible;

                if (showTrackIndex)
                {
                    // Only TrackIndex is shown here, with no disc prefix.
                    trackIndex.Text = (track.TrackIndex).ToString();
                }
                else
                {
                    CoverUtil.SetAlbumImage(cover, track);
                }
            }
        }
    }
}

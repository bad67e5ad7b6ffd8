/*
 * Shows streaming playlists in the album row layout, titling each row with its name or, for a mix,
 * with its description, and shows a loading row wherever the list has no playlist. GetItemViewType
 * returns Item for a non-null entry and Loading otherwise. OnCreateViewHolder builds the matching
 * holder, setting end ellipsis on the title and hiding the artist line once per row.
 * OnBindViewHolder fills only AlbumViewHolder rows, choosing the title text, line mode and cover
 * for each position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Text;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Talvora.Core;
using Talvora.Core.Contents.Streaming;
using Bumptech.Glide;
using Conductor.Util;
using Conductor.ViewHolders;

namespace Conductor.Adapters
{
    class StreamingPlaylistAdapter : StreamingAdapter
    {
        protected readonly IReadOnlyList<IStreamingPlaylist> playlists;

        public override int ItemCount => playlists.Count;

        public StreamingPlaylistAdapter(IReadOnlyList<IStreamingPlaylist> playlists)
        {
            this.playlists = playlists;
        }

        public event EventHandler ItemClick;
        public event EventHandler ItemLongClick;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is AlbumViewHolder viewHolder)
            {
                var playlist = playlists.ElementAtOrDefault(position);
                var mix = playlist.IsMix;
                var albumTitleView = viewHolder.AlbumTitle;
                // A mix shows its Description on up to two lines, and any other playlist shows its
                // Name on one line. Both settings are applied on every bind because a recycled row
                // may have shown the other kind before.
                albumTitleView.Text = mix ? playlist.Description : playlist.Name;
                albumTitleView.SetSingleLine(!mix);
                albumTitleView.SetMaxLines(mix ? 2 : 1);

                var cover = viewHolder.AlbumCover;
                // A null or empty medium-size image URL falls back to the default album image;
                // otherwise Glide loads it with a placeholder.
                if (playlist.ImageUrlForMediumSize is string url && !string.IsNullOrEmpty(url))
                {
                    GlideUtility.Placeholder(Glide.With(cover).Load(url)).Into(cover);
                }
                else
                {
                    CoverUtil.SetDefaultAlbumImage(cover);
                }
            }
        }

        public override int GetItemViewType(int position)
        {
            // A null entry or a position past the end yields null, so either one is shown as a
            // loading row.
            if (playlists.ElementAtOrDefault(position) != null)
            {
                return (int)ViewType.Item;
            }
            return (int)ViewType.Loading;
        }
        
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == (int)StreamingAdapter.ViewType.Item)
            {
                var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_album, parent, false);
                var viewHolder = new AlbumViewHolder(view)
                {
                    AlbumTitle = { Ellipsize = TextUtils.TruncateAt.End }
                };

                // The artist line is hidden for every playlist row at creation, and binding never
                // shows it again.
                viewHolder.AlbumArtistName.Visibility = ViewStates.Gone;
                viewHolder.ItemView.Click += (s, e) => ItemClick?.Invoke(s, e);
                viewHolder.ItemView.LongClick += (s, e) => ItemLongClick?.Invoke(s, e);

                return viewHolder;
            }
            else
            {
                var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_loading, parent, false);
                return new LoadingViewHolder(view);
            }
        }
    }
}

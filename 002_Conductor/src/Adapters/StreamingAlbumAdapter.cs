/*
 * Shows streaming albums as item_album rows and shows a loading row wherever the list has no
 * album. GetItemViewType returns Item for a non-null entry and Loading otherwise.
 * OnCreateViewHolder then builds an AlbumViewHolder that forwards click and long-click for Item
 * rows, or a LoadingViewHolder for any other type. OnBindViewHolder fills only AlbumViewHolder
 * rows, so loading rows stay as inflated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Talvora.Core;
using Talvora.Core.Contents.Streaming;
using Bumptech.Glide;
using Conductor.Util;
using Conductor.ViewHolders;

namespace Conductor.Adapters
{
    public class StreamingAlbumAdapter : StreamingAdapter
    {
        protected readonly IReadOnlyList<IStreamingAlbum> albums;

        /// <summary>
        /// The row count is read from the list on each call, so changes to the list are seen once
        /// the RecyclerView is notified.
        /// </summary>
        public override int ItemCount => albums.Count;

        public StreamingAlbumAdapter(IReadOnlyList<IStreamingAlbum> albums)
        {
            this.albums = albums;
        }

        public event EventHandler ItemClick;
        public event EventHandler ItemLongClick;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is AlbumViewHolder viewHolder)
            {
                var album = albums.ElementAtOrDefault(position);

                viewHolder.AlbumTitle.Text = album.AlbumTitle;
                viewHolder.AlbumArtistName.Text = album.AlbumArtistName;

                ResourceHelper.SetExtraImageOf(viewHolder.ExtraImage, album);

                var cover = viewHolder.AlbumCover;
                // Only a null FrontCover falls back to the default image; any string, even an
                // empty one, goes to Glide with a placeholder and a cross-fade.
                if (album.FrontCover is string url)
                {
                    GlideUtility.CrossFade(GlideUtility.Placeholder(Glide.With(cover).Load(url))).Into(cover);
                }
                else
                {
                    CoverUtil.SetDefaultAlbumImage(cover);
                }
            }
        }
       
        public override int GetItemViewType(int position)
        {
            if (albums.ElementAtOrDefault(position) != null)
            {
                return (int)ViewType.Item;
            }
            // ElementAtOrDefault yields null both for a null entry and for an index outside the
            // list, so either case gets a loading row.
            return (int)ViewType.Loading;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == (int)StreamingAdapter.ViewType.Item)
            {
                var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_album, parent, false);
                var viewHolder = new AlbumViewHolder(view);
                // Click and long-click pass through the item view's own sender and arguments
                // unchanged.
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

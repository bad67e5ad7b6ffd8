/*
 * Shows streaming genres in the album row layout, with the genre name as the title and the genre
 * image as the cover, and shows a loading row wherever the list has no genre. GetItemViewType
 * returns Item only for a non-null entry, and OnCreateViewHolder builds either an AlbumViewHolder
 * that forwards click and long-click, or a LoadingViewHolder. OnBindViewHolder fills only
 * AlbumViewHolder rows.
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
    class StreamingGenreAdapter : StreamingAdapter
    {
        private readonly IReadOnlyList<IStreamingGenre> genres;

        /// <summary>
        /// ItemCount reads genres.Count directly, so the constructor needs a non-null list.
        /// </summary>
        public override int ItemCount => genres.Count;

        public StreamingGenreAdapter(IReadOnlyList<IStreamingGenre> genres)
        {
            this.genres = genres;
        }

        public event EventHandler ItemClick;
        public event EventHandler ItemLongClick;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is AlbumViewHolder viewHolder)
            {
                var genre = genres.ElementAtOrDefault(position);

                viewHolder.AlbumTitle.Text = genre.Name;

                var cover = viewHolder.AlbumCover;
                // Only a null ImageUrl falls back to the default genre image; any string, even an
                // empty one, goes to Glide with the genre placeholder.
                if (genre.ImageUrl is string url)
                {
                    GlideUtility.GenrePlaceholder(Glide.With(cover).Load(url)).Into(cover);
                }
                else
                {
                    CoverUtil.SetDefaultGenreImage(cover);
                }
            }
        }

        public override int GetItemViewType(int position)
        {
            // A null list, a null entry or a position past the end all give a loading row, since
            // the is-pattern fails on null.
            if (genres != null && genres.ElementAtOrDefault(position) is IStreamingGenre)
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
                var viewHolder = new AlbumViewHolder(view);
                // Click and long-click pass through the item view's own sender and arguments.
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

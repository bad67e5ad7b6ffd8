/*
 * Shows streaming artists in the album row layout, with the artist name as the title and the
 * artist image as the cover, and shows a loading row at any position without an artist.
 * GetItemViewType returns Item for a non-null entry and Loading otherwise, and OnCreateViewHolder
 * builds the matching holder. Item rows forward click and long-click through the two events.
 * OnBindViewHolder fills only AlbumViewHolder rows and leaves loading rows as inflated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Talvora.Core.Contents.Streaming;
using Bumptech.Glide;
using Conductor.Util;
using Conductor.ViewHolders;

namespace Conductor.Adapters
{
    class StreamingArtistAdapter : StreamingAdapter
    {
        protected readonly IReadOnlyList<IStreamingArtist> artists;

        public override int ItemCount => artists.Count;

        public StreamingArtistAdapter(IReadOnlyList<IStreamingArtist> artists)
        {
            this.artists = artists;
        }

        public event EventHandler ItemClick;
        public event EventHandler ItemLongClick;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is AlbumViewHolder viewHolder)
            {
                var item = artists.ElementAtOrDefault(position);
                // A null entry leaves the row unchanged, with no title or image set.
                if (item == null) return;

                // Only the title text is set; the artist-name line of the album layout is not
                // written here.
                viewHolder.AlbumTitle.Text = item.ArtistName;

                var cover = viewHolder.AlbumCover;
                // A null or empty image URL falls back to the default album image. Otherwise Glide
                // loads the URL with a placeholder and no cross-fade.
                if (item.ArtistImage is string url && !string.IsNullOrEmpty(url))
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
            // A null entry or a position past the end yields null here, so either one is shown as
            // a loading row.
            if (artists.ElementAtOrDefault(position) != null)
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

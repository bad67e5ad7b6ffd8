/*
 * Binds genre rows from a read-only list. Each row shows the name, an "albums / songs" count, and
 * either the stored image loaded through Glide or the default genre image. Click handlers are
 * attached once per view holder, and getSectionTitle gives a row's Key in upper case.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using Talvora.Core;
using Conductor.Util;
using Conductor.ViewHolders;

namespace Conductor.Adapters
{
    /// <summary>
    /// Genre rows: name, album and song counts (hidden while the library is filtered) and the
    /// genre's image, or a genre placeholder. The events pass the row view as sender.
    /// </summary>
    class GenreAdapter : RecyclerView.Adapter, ISectionTitleProvider
    {
        /// <summary>
        /// The list is protected so subclasses can count and index the same list.
        /// </summary>
        protected readonly IReadOnlyList<IGenreFromDB> genres;

        public GenreAdapter(IReadOnlyList<IGenreFromDB> genres)
        {
            this.genres = genres;
        }

        public event EventHandler ItemClick;
        public event EventHandler ItemLongClick;

        public override int ItemCount => genres.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is GenreViewHolder viewHolder)
            {
                IGenreFromDB genre = genres[position];

                viewHolder.GenreTitle.Text = genre.Name;
                // A genre with 12 albums and 140 songs shows "12 / 140".
                viewHolder.GenreCount.Text = $"{genre.CountOfAlbums} / {genre.CountOfSongs}";
                viewHolder.ShowAlbumAndSongCounts(!UIStatus.IsFiltered);

                var image = viewHolder.GenreImage;
                // Only a byte array is loaded, with the genre placeholder and a cross-fade.
                // Anything else, null included, gets the default image.
                if (genre.GenreImage is byte[] data)
                {
                    GlideUtility.CrossFade(GlideUtility.GenrePlaceholder(Glide.With(image).Load(data))).Into(image);
                }
                else
                {
                    CoverUtil.SetDefaultGenreImage(image);
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_genre, parent, false);
            var viewHolder = new GenreViewHolder(view);

            var itemView = viewHolder.ItemView;
            // Handlers are added here, not in OnBindViewHolder, so rebinding a recycled row does
            // not stack them. Listeners get the row view, not a position.
            itemView.Click += (s, e) => ItemClick?.Invoke(itemView, e);
            itemView.LongClick += (s, e) => ItemLongClick?.Invoke(itemView, e);

            return viewHolder;
        }

        public string getSectionTitle(int position)
        {
            return genres[position].Key.ToUpper();
        }
    }
}

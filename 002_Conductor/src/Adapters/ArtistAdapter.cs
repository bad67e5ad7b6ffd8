/*
 * Binds a list of artists to RecyclerView grid cells, each showing name, album and song counts and
 * an artist image. Images load through Glide from a byte array, with the default album image as
 * fallback. The counts are hidden while UIStatus reports a filter. Taps on a cell and on its More
 * button are raised as two separate adapter events, and section titles come from each artist's
 * Key.
 */
using Bumptech.Glide;
using System;
using System.Collections.Generic;
using Talvora.Core;
using Android.Content;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using Conductor.Util;
using Conductor.ViewHolders;

namespace Conductor.Adapters
{
    internal class ArtistAdapter : RecyclerView.Adapter, ISectionTitleProvider
    {
        protected readonly IReadOnlyList<IArtistFromDB> artists;

        public override int ItemCount => artists.Count;

        public ArtistAdapter(IReadOnlyList<IArtistFromDB> artists)
        {
            this.artists = artists;
        }

        public event EventHandler ItemClick;

        public event EventHandler MoreClick;

        #region ViewHolder
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Glide is bound to the holder's own view context here, so loads follow that view's
            // lifetime.
            Context context = holder.ItemView.Context;

            if(holder is ArtistViewHolder artistViewHolder)
            {
                IArtistFromDB artist = artists[position];

                artistViewHolder.ArtistName.Text = artist.ArtistName;
                artistViewHolder.AlbumCount.Text = artist.CountOfAlbums.ToString();
                artistViewHolder.SongCount.Text = artist.CountOfSongs.ToString();

                ImageView cover = artistViewHolder.ArtistCover;
                // A null or non-byte-array image shows the default album image, replacing any
                // image left from a recycled holder.
                if (artist.ArtistImage is byte[] data)
                {
                    GlideUtility.CrossFade(GlideUtility.Placeholder(Glide.With(context).Load(data)))
                        .Into(cover);
                }
                else
                {
                    CoverUtil.SetDefaultAlbumImage(cover);
                }

                // The counts are shown only while no filter is applied, and this is re-read on
                // every bind.
                artistViewHolder.ShowAlbumAndSongCounts(!UIStatus.IsFiltered);
            }
        }
        #endregion ViewHolder

        #region OnCreateViewHolder
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = LayoutInflater
                .From(parent.Context)
                .Inflate(Resource.Layout.UnitGrid_Artist, parent, false);

            var viewHolder = new ArtistViewHolder(view);
            viewHolder.ItemView.Click += (s, e) => ItemClick?.Invoke(s, e);
            // MoreClick passes the cell view as sender rather than the button, so handlers get the
            // same sender as ItemClick.
            viewHolder.More.Click += (s, e) => MoreClick?.Invoke(viewHolder.ItemView, e);

            return viewHolder;
        }
        #endregion OnCreateViewHolder

        public string getSectionTitle(int position)
        {
            // Returns the artist's Key in upper case as the section label for this position.
            return artists[position].Key.ToUpper();
        }
    }
}

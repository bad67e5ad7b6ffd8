/*
 * Binds a list of albums to a RecyclerView in one of three layouts chosen once at construction: a
 * list row, a grid cell or a square cover tile. OnCreateViewHolder picks the holder type from that
 * layout, and OnBindViewHolder then dispatches on the holder's runtime type to the matching Bind
 * method. Every layout shows the album's front cover through Glide when it is a byte array and the
 * default album image otherwise. Item taps and long taps are forwarded through the adapter's own
 * events, so one set of handlers serves every layout. Section titles for fast scrolling come from
 * each album's Key.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Text;
using AndroidX.Core.Widget;
using AndroidX.RecyclerView.Widget;
using Talvora.Core;
using Talvora.Core.UI;
using Bumptech.Glide;
using Conductor.Util;
using Conductor.ViewHolders;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Conductor.Adapters
{
    internal class AlbumAdapter : RecyclerView.Adapter, ISectionTitleProvider
    {
        /// <summary>
        /// The list is held by reference, and ItemCount and every bind index into it directly, so
        /// any change to it must be followed by a matching notify call on the adapter.
        /// </summary>
        protected readonly IReadOnlyList<IAlbumFromDB> albums;

        private readonly LayoutType layoutType;
        /// <summary>
        /// This is the application context taken from MainActivity.Instance at construction, so
        /// that activity must already exist when an adapter is built; Glide loads are bound to this
        /// context rather than to a view.
        /// </summary>
        private readonly Context context;

        public override int ItemCount => albums.Count;

        public AlbumAdapter(IReadOnlyList<IAlbumFromDB> albums, LayoutType layoutType = LayoutType.Grid)
        {
            this.albums = albums;
            this.layoutType = layoutType;
            this.context = MainActivity.Instance.ApplicationContext;
        }

        /// <summary>
        /// Raised with the tapped item view as sender, whichever layout is in use.
        /// </summary>
        public event EventHandler ItemClick;

        /// <summary>
        /// In the list layout this fires from the row's More button rather than from a long press
        /// on the row.
        /// </summary>
        public event EventHandler ItemLongClick;

        #region Text Handle
        /// <summary>
        /// Sets a TextView's text only after its layout has been measured on a worker thread, so
        /// long titles do not stall scrolling; a null text is shown as the localized unknown
        /// string.
        /// </summary>
        private async Task FillText(TextView textView, string text)
        {
            text = text ?? context.GetString(Resource.String.unknown);
            // A recycled holder can be bound again before this text is measured, so the view is
            // tagged with the text it is to show last.
            textView.Tag = text;
            // The metrics are read from the TextView itself, so the measured text matches that
            // view's font, size and width settings.
            PrecomputedTextCompat precomputedText = await Task.Run<PrecomputedTextCompat>(() =>
            {
                PrecomputedTextCompat.Params textSettings = TextViewCompat.GetTextMetricsParams(textView);
                return PrecomputedTextCompat.Create(text, textSettings);
            });
            // This comparison drops a stale result: if the holder was rebound to another album
            // while this text was being measured, the tag now holds the newer text and this result
            // is discarded.
            if (textView.Tag?.ToString() == text)
                TextViewCompat.SetPrecomputedText(textView, precomputedText);
        }
        #endregion Text Handle

        #region ViewHolder
        /// <summary>
        /// Holders of any other type are left unbound; the holder type is fixed by the layout
        /// chosen in OnCreateViewHolder.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is AlbumViewHolder)
            {
                BindGridViewHolder(position, (AlbumViewHolder)holder);
            } else if(holder is SongViewHolder)
            {
                BindListViewHolder(position, (SongViewHolder)holder);
            } else if(holder is CoverViewHolder)
            {
                BindCoverViewHolder(position, (CoverViewHolder)holder);
            }
        }

        private void BindListViewHolder(int position, SongViewHolder songViewHolder)
        {
            IAlbumFromDB album = albums[position];

            // List rows set their text directly and skip the background measuring used by the
            // grid.
            songViewHolder.Title.Text = album.AlbumTitle;
            songViewHolder.Detail.Text = album.AlbumArtistName;

            ImageView cover = songViewHolder.Cover;
            // A cover that is null or not a byte array falls through to the default image, so a
            // recycled view never keeps the previous album's cover.
            if (album.FrontCover is byte[] data)
            {
                GlideUtility.CrossFade(GlideUtility.Placeholder(Glide.With(context).Load(data)))
                    .Into(cover);
            }
            else
            {
                CoverUtil.SetDefaultAlbumImage(cover);
            }
        }

        private void BindGridViewHolder(int position, AlbumViewHolder albumViewHolder)
        {
            IAlbumFromDB album = albums[position];

            // Neither call is awaited, so binding returns at once and both texts appear once their
            // measuring finishes.
            FillText(albumViewHolder.AlbumTitle, album.AlbumTitle);
            FillText(albumViewHolder.AlbumArtistName, album.AlbumArtistName);

            ImageView cover = albumViewHolder.AlbumCover;
            if (album.FrontCover is byte[] data)
            {
                GlideUtility.CrossFade(GlideUtility.Placeholder(Glide.With(context).Load(data), false))
                    .Into(cover);
            }
            else
            {
                CoverUtil.SetDefaultAlbumImage(cover);
            }
        }

        private void BindCoverViewHolder(int position, CoverViewHolder coverViewHolder)
        {
            IAlbumFromDB album = albums[position];

            //Get the screen width
            Display display = MainActivity.Instance.WindowManager.DefaultDisplay;
            DisplayMetrics metrics = new DisplayMetrics();
            display.GetMetrics(metrics);
            // Tile width is a third of the screen width after 10dp of margins; for example 1080 px
            // at density 3 gives (1080 - 30) / 3 = 350 px, used for both width and height.
            float scale = MainActivity.Instance.Resources.DisplayMetrics.Density;
            //Get the item width. 10dp is the sum of left, right, top, bottom.
            int itemWidth = (int)((metrics.WidthPixels - 10f * scale) / 3);

            //Set the cardview's size
            var v = coverViewHolder.ItemView;
            // Setting both minimum size and layout size keeps the card square even when its
            // content would otherwise size it differently.
            v.SetMinimumWidth(itemWidth);
            v.SetMinimumHeight(itemWidth);
            var lp = v.LayoutParameters;
            lp.Width = itemWidth;
            lp.Height = itemWidth;
            // The params object is assigned back so the view takes the new size on its next layout
            // pass.
            v.LayoutParameters = lp;

            //Set the imageview's size
            var coverLP = coverViewHolder.AlbumCover.LayoutParameters;
            coverLP.Width = itemWidth;
            coverLP.Height = itemWidth;
            // The cover image gets the same size as the card so it fills the whole tile.
            coverViewHolder.AlbumCover.LayoutParameters = coverLP;

            ImageView cover = coverViewHolder.AlbumCover;
            if (album.FrontCover is byte[] data)
            {
                GlideUtility.CrossFade(GlideUtility.Placeholder(Glide.With(context).Load(data), false))
                    .Into(cover);
            }
            else
            {
                CoverUtil.SetDefaultAlbumImage(cover);
            }
        }
        #endregion ViewHolder

        #region OnCreateViewHolder
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The viewType argument is not used; every holder the adapter creates has the single
            // type fixed by layoutType.
            switch (layoutType)
            {
                case LayoutType.List:
                    return CreateListViewHolder(parent);
                case LayoutType.Grid:
                // Any layout value other than List or Cover gets the grid holder.
                default:
                    return CreateGridViewHolder(parent);
                case LayoutType.Cover:
                    return CreateCoverViewHolder(parent);
            }
        }

        private RecyclerView.ViewHolder CreateListViewHolder(ViewGroup parent)
        {
            View view = LayoutInflater
                .From(parent.Context)
                .Inflate(Resource.Layout.List_Song, parent, false);

            var viewHolder = new SongViewHolder(view);
            viewHolder.ItemView.Click += (s, e) => ItemClick?.Invoke(s, e);
            // The More button raises ItemLongClick with the row view as sender, so handlers see
            // the same sender as a long press in the grid layouts.
            viewHolder.More.Click += (s, e) => ItemLongClick?.Invoke(viewHolder.ItemView, e);

            return viewHolder;
        }

        private RecyclerView.ViewHolder CreateGridViewHolder(ViewGroup parent)
        {
            View view = LayoutInflater
                .From(parent.Context)
                .Inflate(Resource.Layout.UnitGrid_Album, parent, false);

            var viewHolder = new AlbumViewHolder(view);
            viewHolder.ItemView.Click += (s, e) => ItemClick?.Invoke(s, e);
            viewHolder.ItemView.LongClick += (s, e) => ItemLongClick?.Invoke(s, e);

            return viewHolder;
        }

        private RecyclerView.ViewHolder CreateCoverViewHolder(ViewGroup parent)
        {
            View view = LayoutInflater
                .From(parent.Context)
                .Inflate(Resource.Layout.UnitCover_Album, parent, false);

            var viewHolder = new CoverViewHolder(view);
            viewHolder.ItemView.Click += (s, e) => ItemClick?.Invoke(s, e);
            viewHolder.ItemView.LongClick += (s, e) => ItemLongClick?.Invoke(s, e);

            return viewHolder;
        }
        #endregion OnCreateViewHolder

        /// <summary>
        /// Returns the album's Key in upper case as the section label for the item at this
        /// position.
        /// </summary>
        public string getSectionTitle(int position)
        {
            return albums[position].Key.ToUpper();
        }
    }
}

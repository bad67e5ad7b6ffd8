/*
 * Holds the two image views of a cover-only row, looked up once by resource id when the holder is
 * built.
 */
using Android.Views;
using Android.Widget;

using AndroidX.CardView.Widget;
using AndroidX.RecyclerView.Widget;
using Conductor;

namespace Conductor.ViewHolders
{
    class CoverViewHolder : RecyclerView.ViewHolder 
    {
        public ImageView AlbumCover { get; set; }

        public ImageView ExtraImage { get; set; }

        public CoverViewHolder(View view) : base(view)
        {
            AlbumCover = view.FindViewById<ImageView>(Resource.Id.AlbumCover);
            ExtraImage = view.FindViewById<ImageView>(Resource.Id.ExtraImage);
        }
    }
}

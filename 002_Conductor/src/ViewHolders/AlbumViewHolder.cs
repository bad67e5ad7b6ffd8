/*
 * Holds the four views of an album row for a RecyclerView adapter to bind, looking each up once by
 * resource id when the holder is built. If an id is absent from the inflated layout, FindViewById
 * returns null and that property stays null.
 */
using Android.Views;
using Android.Widget;

using AndroidX.CardView.Widget;
using AndroidX.RecyclerView.Widget;
using Conductor;

namespace Conductor.ViewHolders
{
    class AlbumViewHolder : RecyclerView.ViewHolder 
    {
        public TextView AlbumTitle { get; set; }
        
        public TextView AlbumArtistName { get; set; }
        
        public ImageView AlbumCover { get; set; }
        
        public ImageView ExtraImage { get; set; }
        
        public AlbumViewHolder(View view) : base(view)
        {
            AlbumTitle = view.FindViewById<TextView>(Resource.Id.AlbumTile);
            AlbumArtistName = view.FindViewById<TextView>(Resource.Id.AlbumArtist);
            AlbumCover = view.FindViewById<ImageView>(Resource.Id.AlbumCover);
            ExtraImage = view.FindViewById<ImageView>(Resource.Id.ExtraImage);
        }
    }
}

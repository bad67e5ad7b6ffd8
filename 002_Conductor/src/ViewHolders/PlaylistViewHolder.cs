/*
 * Holds a playlist row's name text and its delete and edit icons.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Conductor.ViewHolders
{
    class PlaylistViewHolder : RecyclerView.ViewHolder
    {
        public TextView PlaylistName { get; set; }
        public ImageView Delete { get; set; }
        public ImageView Edit { get; set; }

        public PlaylistViewHolder(View itemView) : base(itemView)
        {
            // ItemView and the itemView parameter are the same view here, so the mixed lookups all
            // search one row.
            PlaylistName = ItemView.FindViewById<TextView>(Resource.Id.textViewPlaylist);
            Delete = itemView.FindViewById<ImageView>(Resource.Id.imageViewDelete);
            Edit = ItemView.FindViewById<ImageView>(Resource.Id.imageViewEdit);
        }
    }
}

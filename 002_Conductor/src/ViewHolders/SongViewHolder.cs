/*
 * Caches a song row's title, detail, more-menu, cover and track-index views for a RecyclerView
 * adapter. Each is found once at construction; a layout lacking one of the ids leaves that
 * property null.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Conductor.ViewHolders
{
    public class SongViewHolder : RecyclerView.ViewHolder
    {
        public TextView Title { get; set; }
        public TextView Detail { get; set; }
        public ImageView More { get; set; }
        public ImageView Cover { get; set; }
        public TextView TrackIndex { get; set; }

        public SongViewHolder(View view) : base(view)
        {
            Title = view.FindViewById<TextView>(Resource.Id.textViewSongTitle);
            Detail = view.FindViewById<TextView>(Resource.Id.textViewDetail);
            More = view.FindViewById<ImageView>(Resource.Id.imageViewMore);
            Cover = view.FindViewById<ImageView>(Resource.Id.imageViewCover);
            TrackIndex = view.FindViewById<TextView>(Resource.Id.textViewTrackIndex);
        }
    }
}

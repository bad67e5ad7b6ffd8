/*
 * Caches a streaming song row's title, detail, cover, more-menu, extra image and track-index
 * views. Title, detail and cover use their own streaming ids, while the other three reuse ids that
 * SongViewHolder or QueueViewHolder also look up.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Conductor.ViewHolders
{
    class StreamingSongViewHolder : RecyclerView.ViewHolder
    {
        public TextView Title { get; set; }
        public TextView Detail { get; set; }
        public ImageView Cover { get; set; }
        public ImageView More { get; set; }
        public ImageView ExtraImage { get; set; }
        public TextView TrackIndex { get; set; }

        public StreamingSongViewHolder(View view) : base(view)
        {
            Title = view.FindViewById<TextView>(Resource.Id.textViewStreamingTitle);
            Detail = view.FindViewById<TextView>(Resource.Id.textViewStreamingDetail);
            Cover = view.FindViewById<ImageView>(Resource.Id.imageViewStreamingCover);
            More = view.FindViewById<ImageView>(Resource.Id.imageViewMore);
            ExtraImage = view.FindViewById<ImageView>(Resource.Id.imageViewExtra);
            TrackIndex = view.FindViewById<TextView>(Resource.Id.textViewTrackIndex);
        }
    }
}

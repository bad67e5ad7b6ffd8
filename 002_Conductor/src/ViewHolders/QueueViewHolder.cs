/*
 * Caches the views of one queue row: a content background, title and detail text, cover,
 * more-menu, service and extra images. All are looked up once from the inflated row; an id missing
 * from the layout leaves its property null.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Conductor.ViewHolders
{
    public class QueueViewHolder : RecyclerView.ViewHolder
    {
        public View CellBackground { get; set; }
        public TextView Title { get; set; }
        public TextView Detail { get; set; }
        public ImageView Cover { get; set; }
        public ImageView More { get; set; }
        public ImageView ServiceImage { get; set; }
        public ImageView ExtraImage { get; set; }

        public QueueViewHolder(View itemView) : base(itemView)
        {
            // CellBackground is typed as a plain View, so whatever view type holds this id can be
            // used.
            CellBackground = itemView.FindViewById<View>(Resource.Id.linearLayoutContent);
            Title = ItemView.FindViewById<TextView>(Resource.Id.textViewQueueTitle);
            Detail = ItemView.FindViewById<TextView>(Resource.Id.textViewQueueDetail);
            Cover = itemView.FindViewById<ImageView>(Resource.Id.imageViewQueueCover);
            More = itemView.FindViewById<ImageView>(Resource.Id.imageViewMore);
            ServiceImage= itemView.FindViewById<ImageView>(Resource.Id.imageViewServiceImage);
            ExtraImage = ItemView.FindViewById<ImageView>(Resource.Id.imageViewExtra);
        }
    }
}

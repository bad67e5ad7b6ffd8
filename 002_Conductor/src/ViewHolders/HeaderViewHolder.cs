using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Conductor.ViewHolders
{
    /// <summary>
    /// Holds the header text, cover image and more button of a list header cell.
    /// </summary>
    class HeaderViewHolder : RecyclerView.ViewHolder
    {
        public TextView Header { get; set; }
        public ImageView Cover { get; set; }
        public ImageView More { get; set; }

        public HeaderViewHolder(View view) : base(view)
        {
            Header = view.FindViewById<TextView>(Resource.Id.textViewHeader);
            Cover = view.FindViewById<ImageView>(Resource.Id.imageViewCover);
            More = view.FindViewById<ImageView>(Resource.Id.imageViewMore);
        }
    }
}

/*
 * Holds a keyword row's text view and remove icon.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Conductor.ViewHolders
{
    class KeywordViewHolder : RecyclerView.ViewHolder
    {
        public TextView Keyword { get; set; }
        public ImageView Close { get; set; }

        public KeywordViewHolder(View itemView) : base(itemView)
        {
            // ItemView is the view handed to the base constructor, so this searches the same view
            // as itemView.
            Keyword = ItemView.FindViewById<TextView>(Resource.Id.textViewKeyword);
            Close = ItemView.FindViewById<ImageView>(Resource.Id.imageViewRemove);
        }
    }
}

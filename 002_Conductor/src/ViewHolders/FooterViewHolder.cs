/*
 * Keeps the footer button of a list row, found once under the textViewFooter id.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Conductor.ViewHolders
{
    class FooterViewHolder : RecyclerView.ViewHolder
    {
        public Button Footer { get; set; }

        public FooterViewHolder(View view) : base(view)
        {
            Footer = view.FindViewById<Button>(Resource.Id.textViewFooter);
        }
    }
}

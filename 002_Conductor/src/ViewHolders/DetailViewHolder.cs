/*
 * Holds the key and value text views of one detail row, looked up once when the holder is created
 * so binding code can set them directly.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Conductor.ViewHolders
{
    class DetailViewHolder : RecyclerView.ViewHolder
    {
        public TextView Key { get; set; }
        public TextView Value { get; set; }

        public DetailViewHolder(View view) : base(view)
        {
            Key = view.FindViewById<TextView>(Resource.Id.textViewKey);
            Value = view.FindViewById<TextView>(Resource.Id.textViewValue);
        }
    }
}

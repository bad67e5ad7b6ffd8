/*
 * Caches the title, checkbox and next-arrow views of a folder row for a RecyclerView adapter;
 * FindViewById runs once per holder, and an id missing from the layout leaves its property null.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Conductor.ViewHolders
{
    class FolderViewHolder : RecyclerView.ViewHolder
    {
        public TextView Title { get; set; }
        public CheckBox Check { get; set; }
        public ImageView Next { get; set; }

        public FolderViewHolder(View view) : base(view)
        {
            Check = view.FindViewById<CheckBox>(Resource.Id.checkBoxFolder);
            Title = view.FindViewById<TextView>(Resource.Id.textViewTitle);
            Next = view.FindViewById<ImageView>(Resource.Id.imageViewNext);
        }
    }
}

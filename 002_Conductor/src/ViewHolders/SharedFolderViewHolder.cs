/*
 * Holds the single folder-name text view of a shared-folder row, found once at construction.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Conductor.ViewHolders
{
    class SharedFolderViewHolder : RecyclerView.ViewHolder
    {
        public TextView Folder { get; set; }

        public SharedFolderViewHolder(View view) : base(view)
        {
            Folder = view.FindViewById<TextView>(Resource.Id.textViewFolder);
        }
    }
}

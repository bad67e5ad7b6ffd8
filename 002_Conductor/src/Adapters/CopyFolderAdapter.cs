/*
 * Shows folders for a copy selection by adding a visible check box to the base folder row, set
 * from the folder's Checked flag.
 */
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Conductor.ViewHolders;
using Talvora.Core;

namespace Conductor.Adapters
{
    class CopyFolderAdapter : FolderAdapter
    {
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);

            if (holder is FolderViewHolder folderViewHolder)
            {
                // The base binding runs first, so only the check box is changed here; its state is
                // set on every bind so recycled rows show the correct value.
                IFolderUIItem folder = Items[position];

                var check = folderViewHolder.Check;
                check.Visibility = ViewStates.Visible;
                check.Checked = folder.Checked;
            }
        }
    }
}

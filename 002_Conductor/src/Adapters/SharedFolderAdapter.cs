/*
 * Binds a list of folder names to single-text rows: each row shows the name at its position, and
 * an unset list counts as empty, so the adapter can be attached before the names arrive.
 */
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Conductor.ViewHolders;

namespace Conductor.Adapters
{
    /// <summary>Rows of the folders a network storage server shares.</summary>
    class SharedFolderAdapter : RecyclerView.Adapter
    {
        public IList<string> Folders { get; set; }

        /// <summary>
        /// Folders stays null until it is set, and this gives 0 then, so the list stays blank
        /// instead of failing.
        /// </summary>
        public override int ItemCount => Folders?.Count ?? 0;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is SharedFolderViewHolder viewHolder)
            {
                viewHolder.Folder.Text = Folders[position];
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_shared_folder, parent, false);
            return new SharedFolderViewHolder(view);
        }
    }
}

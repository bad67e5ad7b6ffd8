using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Talvora.Core;
using Conductor.ViewHolders;

namespace Conductor.Adapters
{
    /// <summary>
    /// Rows of the current folder: its folders (with the next arrow) and files. Below the root,
    /// each row has a checkbox that picks it for copying; the player's disks at the root have none.
    /// The events pass the row view as sender.
    /// </summary>
    class FolderAdapter : RecyclerView.Adapter
    {
        public IList<IFolderUIItem> Items { get; set; }

        public IFileBrowser FileBrowser { get; set; }

        public event EventHandler ItemClick;
        public event EventHandler ItemLongClick;
        public event EventHandler CheckBoxClick;

        public override int ItemCount => Items?.Count ?? 0;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is FolderViewHolder viewHolder)
            {
                IFolderUIItem item = Items[position];

                viewHolder.Title.Text = item.Name;
                viewHolder.Next.Visibility = item.IsFolder ? ViewStates.Visible : ViewStates.Invisible;

                bool selectable = FileBrowser != null && !FileBrowser.IsRootFolder();
                viewHolder.Check.Visibility = selectable ? ViewStates.Visible : ViewStates.Gone;
                viewHolder.Check.Checked = item.Checked;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_folder, parent, false);
            var viewHolder = new FolderViewHolder(view);

            var itemView = viewHolder.ItemView;
            itemView.Click += (s, e) => ItemClick?.Invoke(itemView, e);
            itemView.LongClick += (s, e) => ItemLongClick?.Invoke(itemView, e);

            // The box has already toggled itself; its state goes to the item before the handlers
            // run, and they get the row, whose position the list knows.
            viewHolder.Check.Click += (s, e) =>
            {
                var position = viewHolder.AdapterPosition;
                if (position < 0)
                    return;

                Items[position].Checked = viewHolder.Check.Checked;
                CheckBoxClick?.Invoke(itemView, e);
            };

            return viewHolder;
        }
    }
}

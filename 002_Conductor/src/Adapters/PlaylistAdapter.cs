/*
 * Binds a list of playlist names, each row with Delete and Edit buttons that are hidden on row 0.
 * The list is held by reference, so the caller's changes show after a notify. The three events
 * pass only the row view, and the listener must work out which row it is.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Conductor.ViewHolders;

namespace Conductor.Adapters
{
    /// <summary>
    /// Playlist names. Row 0 is the songs played last, which can be neither edited nor deleted.
    /// The events pass the row view as sender.
    /// </summary>
    class PlaylistAdapter : RecyclerView.Adapter
    {
        private readonly List<(string name, bool isEditing)> names;

        public PlaylistAdapter(List<(string name, bool isEditing)> names)
        {
            this.names = names;
        }

        public event EventHandler ItemClick;
        public event EventHandler DeleteClick;
        public event EventHandler EditClick;

        public override int ItemCount => names.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is PlaylistViewHolder viewHolder)
            {
                viewHolder.PlaylistName.Text = names[position].name;

                // Visibility is set on every bind, not just for row 0. Otherwise a recycled holder
                // that was row 0 would keep its buttons hidden.
                var buttonVisibility = position == 0 ? ViewStates.Gone : ViewStates.Visible;
                viewHolder.Delete.Visibility = buttonVisibility;
                viewHolder.Edit.Visibility = buttonVisibility;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_playlist, parent, false);
            var viewHolder = new PlaylistViewHolder(view);

            var itemView = viewHolder.ItemView;
            // Handlers are wired once per holder at creation, so rebinding adds no extra handlers.
            itemView.Click += (s, e) => ItemClick?.Invoke(itemView, e);
            viewHolder.Delete.Click += (s, e) => DeleteClick?.Invoke(itemView, e);
            viewHolder.Edit.Click += (s, e) => EditClick?.Invoke(itemView, e);

            return viewHolder;
        }
    }
}

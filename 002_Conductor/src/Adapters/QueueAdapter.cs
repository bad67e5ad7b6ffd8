/*
 * Shows the player's queue and applies drags and swipes to it. While a drag runs, OnItemMove
 * reorders a private copy of the queue, and ItemCount and binding read that copy instead of the
 * queue. When the drag ends, OnItemMoved sends one move to the player, drops the copy and redraws
 * from the queue. A swipe removes the entry on the player and redraws. Both player calls run
 * behind a progress dialog on the given context.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Player;
using Conductor.Util;
using Conductor.ViewHolders;

namespace Conductor.Adapters
{
    /// <summary>
    /// The player's queue, the playing entry highlighted. A drag moves rows here step by step and
    /// tells the player once it ends; a swipe removes the entry on the player. Until the player has
    /// taken a move, the rows keep the dragged order.
    /// </summary>
    class QueueAdapter : RecyclerView.Adapter, IItemTouchHelperAdapter
    {
        private readonly Context context;
        private readonly IPlaylist queue;
        private readonly IPlayerController controller;
        /// <summary>
        /// This is null except during a drag. It holds the same item objects as the queue,
        /// reordered.
        /// </summary>
        private List<IPlayableItem> draggedOrder;

        public QueueAdapter(Context context, IPlaylist queue, IPlayerController controller)
        {
            this.context = context;
            this.queue = queue;
            this.controller = controller;
        }

        public event EventHandler<ClickEventArgs> ItemClick;
        public event EventHandler<ClickEventArgs> MoreClick;

        public override int ItemCount => draggedOrder?.Count ?? queue.Count;

        private IPlayableItem ItemAt(int position) => draggedOrder != null ? draggedOrder[position] : queue[position];

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is QueueViewHolder viewHolder)
            {
                var item = ItemAt(position);

                viewHolder.Title.Text = item.Title;
                viewHolder.Detail.Text = item.ArtistName;
                viewHolder.ExtraImage.Visibility = ViewStates.Gone;

                // The playing entry is found by item, so the highlight stays on it while dragging.
                int current = TalvoraHelper.CurrentTalvora?.Status?.CurrentTrackIndex ?? -1;
                // The index is checked against the queue's bounds first, and == compares the
                // interface references, so only that exact entry is highlighted.
                bool playing = current >= 0 && current < queue.Count && item == queue[current];
                viewHolder.CellBackground.Background = playing ? new ColorDrawable(Colors.QueueHighlightedColor) : null;

                if (item is IStreamingTrack track)
                {
                    viewHolder.ServiceImage.Visibility = ViewStates.Visible;
                    viewHolder.ServiceImage.SetImageResource(ResourceHelper.GetServiceIcon(track.ServiceType));
                    // The streaming cover load is started without awaiting, so binding does not
                    // wait for it.
                    _ = CoverUtil.FillCoverForStreaming(track, viewHolder.Cover, size: ImageSize.Small);
                }
                else
                {
                    viewHolder.ServiceImage.Visibility = ViewStates.Gone;
                    CoverUtil.FillCoverForLocal(item, viewHolder.Cover);
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_queue, parent, false);
            var viewHolder = new QueueViewHolder(view);

            var itemView = viewHolder.ItemView;
            itemView.Click += (s, e) => ItemClick?.Invoke(itemView, new ClickEventArgs { Position = viewHolder.AdapterPosition });
            viewHolder.More.Click += (s, e) => MoreClick?.Invoke(itemView, new ClickEventArgs { Position = viewHolder.AdapterPosition });

            return viewHolder;
        }

        public void OnItemMove(int fromPosition, int toPosition)
        {
            // The first move of a drag snapshots the queue, and later moves reorder the snapshot.
            if (draggedOrder == null)
            {
                draggedOrder = new List<IPlayableItem>();
                for (int i = 0; i < queue.Count; i++)
                    draggedOrder.Add(queue[i]);
            }

            // A move is a remove then an insert: with A B C D, moving 0 to 2 first gives B C D and
            // then B C A D.
            var item = draggedOrder[fromPosition];
            draggedOrder.RemoveAt(fromPosition);
            draggedOrder.Insert(toPosition, item);
            NotifyItemMoved(fromPosition, toPosition);
        }

        public async void OnItemMoved(int fromPosition, int toPosition)
        {
            // A drag that ends where it began sends nothing to the player.
            if (fromPosition != toPosition)
                await context.RunOnBackgroundWithDialog(controller.MoveAsync(fromPosition, toPosition));

            // Dropping the copy makes ItemCount and ItemAt read the queue again, and the full
            // refresh redraws every row from it.
            draggedOrder = null;
            NotifyDataSetChanged();
        }

        public async void OnItemDismiss(int position)
        {
            // The removal is awaited before redrawing, so the refresh comes after the player call
            // completes.
            await context.RunOnBackgroundWithDialog(controller.RemoveAtAsync(position));
            NotifyDataSetChanged();
        }
    }
}

using AndroidX.RecyclerView.Widget;

namespace Conductor.Adapters
{
    /// <summary>
    /// Drag up and down to reorder the queue, swipe sideways to remove an entry. Each drag step
    /// goes to OnItemMove; when the row is let go, OnItemMoved gets where the drag began and ended.
    /// </summary>
    class RecyclerViewItemCallback : ItemTouchHelper.Callback
    {
        private readonly IItemTouchHelperAdapter adapter;
        private int dragFrom = -1;
        private int dragTo = -1;

        public RecyclerViewItemCallback(QueueAdapter adapter)
        {
            this.adapter = adapter;
        }

        public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {
            return MakeMovementFlags(ItemTouchHelper.Up | ItemTouchHelper.Down, ItemTouchHelper.Left | ItemTouchHelper.Right);
        }

        public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
        {
            int from = viewHolder.AdapterPosition;
            int to = target.AdapterPosition;

            if (dragFrom < 0)
                dragFrom = from;
            dragTo = to;

            adapter.OnItemMove(from, to);
            return true;
        }

        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
        {
            adapter.OnItemDismiss(viewHolder.AdapterPosition);
        }

        public override void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {
            base.ClearView(recyclerView, viewHolder);

            if (dragFrom >= 0)
                adapter.OnItemMoved(dragFrom, dragTo);

            dragFrom = -1;
            dragTo = -1;
        }
    }
}

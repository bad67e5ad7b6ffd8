// Stand-in for AndroidX RecyclerView (AndroidX.RecyclerView.Widget).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    /// <summary>
    /// A list that binds every item of its adapter: the item views are its children, in adapter
    /// order. A new adapter or a Notify* binds them all again on the UI thread's next turn, holders
    /// reused by view type. Scrolling comes with the host's input.
    /// </summary>
    public class RecyclerView : ViewGroup
    {
        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;

        private readonly List<OnScrollListener> _scrollListeners = new List<OnScrollListener>();
        private readonly List<ViewHolder> _holders = new List<ViewHolder>();
        private Adapter _adapter;
        private bool _layoutPending;

        public RecyclerView(Context context) : base(context)
        {
        }

        public bool HasFixedSize { get; set; }
        public bool NestedScrollingEnabled { get; set; } = true;
        public int ScrollState { get; private set; }
        public LayoutManager Layout { get; private set; }
        /// <summary>
        /// Null until SetItemAnimator is called, while RecyclerView starts with a
        /// DefaultItemAnimator.
        /// </summary>
        public ItemAnimator Animator { get; private set; }
        public int ScrollPosition { get; private set; }

        public Adapter GetAdapter()
        {
            return _adapter;
        }

        public void SetAdapter(Adapter adapter)
        {
            _adapter?.Lists.Remove(this);
            _adapter = adapter;
            _adapter?.Lists.Add(this);
            _holders.Clear();
            RequestLayout();
        }

        public void SwapAdapter(Adapter adapter, bool removeAndRecycleExistingViews)
        {
            // The flag is ignored, so holders are always dropped as in SetAdapter.
            SetAdapter(adapter);
        }

        internal void RequestLayout()
        {
            if (_layoutPending)
            {
                return;
            }
            _layoutPending = true;
            Android.App.Host.Post(Bind);
        }

        /// <summary>Binds every item: its view type, a holder of that type (made when none is free), OnBindViewHolder.</summary>
        private void Bind()
        {
            _layoutPending = false;
            var free = new List<ViewHolder>(_holders);
            _holders.Clear();
            RemoveAllViews();
            if (_adapter == null)
            {
                return;
            }
            for (var position = 0; position < _adapter.ItemCount; position++)
            {
                var viewType = _adapter.GetItemViewType(position);
                var holder = free.Find(h => h.ItemViewType == viewType);
                if (holder != null)
                {
                    free.Remove(holder);
                }
                else
                {
                    holder = _adapter.OnCreateViewHolder(this, viewType);
                    holder.ItemViewType = viewType;
                }
                _holders.Add(holder);
                AddView(holder.ItemView);
                _adapter.OnBindViewHolder(holder, position);
            }
        }

        /// <summary>The helper that takes the host's drags and swipes on its rows.</summary>
        internal ItemTouchHelper TouchHelper { get; set; }

        internal ViewHolder HolderAt(int position)
        {
            return position >= 0 && position < _holders.Count ? _holders[position] : null;
        }

        /// <summary>A row dragged one place: its view and holder move there before the list binds again.</summary>
        internal void MoveRow(int from, int to)
        {
            var holder = _holders[from];
            _holders.RemoveAt(from);
            _holders.Insert(to, holder);
            RemoveView(holder.ItemView);
            InsertView(holder.ItemView, to);
        }

        /// <summary>The host's input: the user scrolls the list to its last item and lets go.</summary>
        internal void ScrollToEnd()
        {
            var last = Math.Max(0, (_adapter?.ItemCount ?? 0) - 1);
            var dy = last - ScrollPosition;
            SetScrollState(ScrollStateDragging);
            ScrollPosition = last;
            foreach (var listener in _scrollListeners.ToArray())
            {
                listener.OnScrolled(this, 0, dy);
            }
            SetScrollState(ScrollStateIdle);
        }

        private void SetScrollState(int state)
        {
            ScrollState = state;
            foreach (var listener in _scrollListeners.ToArray())
            {
                listener.OnScrollStateChanged(this, state);
            }
        }

        public void SetLayoutManager(LayoutManager layout)
        {
            Layout = layout;
        }

        public void SetItemAnimator(ItemAnimator animator)
        {
            Animator = animator;
        }

        public void AddOnScrollListener(OnScrollListener listener)
        {
            _scrollListeners.Add(listener);
        }

        public void RemoveOnScrollListener(OnScrollListener listener)
        {
            _scrollListeners.Remove(listener);
        }

        public void ScrollToPosition(int position)
        {
            ScrollPosition = position;
        }

        /// <summary>The layout manager runs the scroll; the list ends at the position.</summary>
        public void SmoothScrollToPosition(int position)
        {
            Layout?.SmoothScrollToPosition(this, new State(), position);
            ScrollPosition = position;
        }

        /// <summary>Whether it can scroll down (direction > 0) or up: not past its last or first item.</summary>
        public bool CanScrollVertically(int direction)
        {
            var count = _adapter?.ItemCount ?? 0;
            return direction > 0 ? ScrollPosition < count - 1 : ScrollPosition > 0;
        }

        /// <summary>
        /// These count items, so the extent is 1 and the range is the item count, while
        /// RecyclerView takes pixel-based values from its layout manager; all horizontal values are
        /// 0.
        /// </summary>
        public int ComputeVerticalScrollExtent()
        {
            return 1;
        }

        public int ComputeVerticalScrollOffset()
        {
            return ScrollPosition;
        }

        public int ComputeVerticalScrollRange()
        {
            return _adapter?.ItemCount ?? 0;
        }

        public int ComputeHorizontalScrollExtent()
        {
            return 0;
        }

        public int ComputeHorizontalScrollOffset()
        {
            return 0;
        }

        public int ComputeHorizontalScrollRange()
        {
            return 0;
        }

        /// <summary>The item view's position; it must be a child of this list.</summary>
        public int GetChildAdapterPosition(View child)
        {
            if (child.Parent != this)
            {
                throw new System.ArgumentException($"View {child} is not a direct child of {this}");
            }
            return IndexOfChild(child);
        }

        public abstract class Adapter : Java.Lang.Object
        {
            /// <summary>The lists showing this adapter; a change binds them again.</summary>
            internal List<RecyclerView> Lists { get; } = new List<RecyclerView>();

            public abstract int ItemCount { get; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual int GetItemViewType(int position)
            {
                return 0;
            }

            private void Changed()
            {
                foreach (var list in Lists.ToArray())
                {
                    list.RequestLayout();
                }
            }

            public void NotifyDataSetChanged()
            {
                Changed();
            }

            public void NotifyItemChanged(int position)
            {
                Changed();
            }

            public void NotifyItemInserted(int position)
            {
                Changed();
            }

            public void NotifyItemRemoved(int position)
            {
                Changed();
            }

            public void NotifyItemRangeChanged(int positionStart, int itemCount)
            {
                Changed();
            }

            public void NotifyItemRangeInserted(int positionStart, int itemCount)
            {
                Changed();
            }

            public void NotifyItemMoved(int fromPosition, int toPosition)
            {
                Changed();
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView;
            }

            public View ItemView { get; set; }
            internal int ItemViewType { get; set; }

            /// <summary>The row's place in the list, or -1 while it is not in one.</summary>
            public int AdapterPosition => ItemView.Parent is RecyclerView list ? list.GetChildAdapterPosition(ItemView) : -1;
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            public SmoothScroller CurrentSmoothScroller { get; private set; }

            public virtual void SmoothScrollToPosition(RecyclerView recyclerView, State state, int position)
            {
            }

            public void StartSmoothScroll(SmoothScroller smoothScroller)
            {
                // Only records the scroller here; AndroidX starts scrolling toward its target
                // position.
                CurrentSmoothScroller = smoothScroller;
            }
        }

        public class State : Java.Lang.Object
        {
        }

        public abstract class SmoothScroller : Java.Lang.Object
        {
            public int TargetPosition { get; set; } = -1;
        }

        public abstract class ItemAnimator : Java.Lang.Object
        {
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
            }

            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
            }
        }
    }

    /// <summary>
    /// SmoothScrollToPosition is not overridden here, so it scrolls nothing, unlike AndroidX, which
    /// starts a LinearSmoothScroller.
    /// </summary>
    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context)
        {
        }
    }

    public class LinearSmoothScroller : RecyclerView.SmoothScroller
    {
        public LinearSmoothScroller(Context context)
        {
        }

        /// <summary>The distance that brings the view into the box, by the snap preference.</summary>
        public virtual int CalculateDtToFit(int viewStart, int viewEnd, int boxStart, int boxEnd, int snapPreference)
        {
            // snapPreference is ignored, so the view's start always lines up with the box's start;
            // AndroidX also snaps to the end or to the nearest edge.
            return boxStart - viewStart;
        }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context)
        {
            SpanCount = spanCount;
        }

        public int SpanCount { get; set; }
        public SpanSizeLookup Lookup { get; private set; }

        public void SetSpanSizeLookup(SpanSizeLookup spanSizeLookup)
        {
            Lookup = spanSizeLookup;
        }

        public abstract class SpanSizeLookup : Java.Lang.Object
        {
            public abstract int GetSpanSize(int position);
        }
    }

    public class DefaultItemAnimator : RecyclerView.ItemAnimator
    {
    }

    /// <summary>Drag and swipe on a list's rows; the moves come with the host's input.</summary>
    public class ItemTouchHelper : Java.Lang.Object
    {
        public const int Up = 1;
        public const int Down = 2;
        public const int Left = 4;
        public const int Right = 8;

        public ItemTouchHelper(Callback callback)
        {
            TouchCallback = callback;
        }

        public Callback TouchCallback { get; }
        public RecyclerView RecyclerView { get; private set; }

        /// <summary>Null detaches it from its list.</summary>
        public void AttachToRecyclerView(RecyclerView recyclerView)
        {
            if (RecyclerView != null)
            {
                RecyclerView.TouchHelper = null;
            }
            RecyclerView = recyclerView;
            if (recyclerView != null)
            {
                recyclerView.TouchHelper = this;
            }
        }

        /// <summary>
        /// The host's input: the user drags the row at from to to, one place at a time (OnMove for
        /// each, where the callback allows dragging that way), and lets go (ClearView).
        /// </summary>
        internal bool Drag(int from, int to)
        {
            var holder = RecyclerView?.HolderAt(from);
            if (holder == null || RecyclerView.HolderAt(to) == null)
            {
                return false;
            }
            var dragFlags = TouchCallback.GetMovementFlags(RecyclerView, holder) >> 16;
            if ((dragFlags & (to > from ? Down : Up)) == 0)
            {
                return false;
            }
            for (var position = from; position != to; position += to > from ? 1 : -1)
            {
                var next = position + (to > from ? 1 : -1);
                if (!TouchCallback.OnMove(RecyclerView, holder, RecyclerView.HolderAt(next)))
                {
                    break;
                }
                RecyclerView.MoveRow(position, next);
            }
            TouchCallback.ClearView(RecyclerView, holder);
            return true;
        }

        /// <summary>The host's input: the user swipes the row away (Left or Right, where the callback allows it).</summary>
        internal bool Swipe(int position, int direction)
        {
            var holder = RecyclerView?.HolderAt(position);
            if (holder == null || ((TouchCallback.GetMovementFlags(RecyclerView, holder) >> 8) & 0xff & direction) == 0)
            {
                return false;
            }
            TouchCallback.OnSwiped(holder, direction);
            TouchCallback.ClearView(RecyclerView, holder);
            return true;
        }

        public abstract class Callback : Java.Lang.Object
        {
            public abstract int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder);

            public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);

            public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);

            public virtual void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
            {
            }

            public static int MakeMovementFlags(int dragFlags, int swipeFlags)
            {
                // Leaves out the low byte that AndroidX fills with the drag and swipe flags
                // together for the idle state; the swipe and drag bytes match.
                return (swipeFlags << 8) | (dragFlags << 16);
            }
        }
    }
}

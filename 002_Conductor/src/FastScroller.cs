/*
 * Keeps a handle and a bubble beside a RecyclerView in step with the list in both directions. A
 * scroll listener created in the constructor moves the handle as the list scrolls. Handle_Touch
 * works the other way: it turns a drag into a relative position that both places the handle and
 * scrolls the list. _manuallyChangingPosition, set for the length of a drag, stops the two paths
 * from fighting each other. SetViewProvider must run before anything uses the handle or the
 * bubble, and the constructor makes sure it does.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Conductor.ViewProvider;

namespace Conductor
{
    /// <summary>
    /// A handle beside a list that follows its scrolling and scrolls it when dragged, with a
    /// bubble showing the section title of the item it is on (when the adapter is an
    /// ISectionTitleProvider).
    /// </summary>
    public class FastScroller : LinearLayout
    {
        private readonly RecyclerViewScrollListener _scrollListener;
        private RecyclerView _recyclerView;
        private View _bubble;
        private View _handle;
        private TextView _bubbleTextView;
        private bool _manuallyChangingPosition;

        public FastScroller(Context context) : this(context, null)
        {
        }

        public FastScroller(Context context, IAttributeSet attrs) : base(context)
        {
            Orientation = Orientation.Vertical;
            _scrollListener = new RecyclerViewScrollListener(this);
            SetViewProvider(new DefaultScrollerViewProvider());
        }

        /// <summary>Raised when dragging the handle brings the list to its last item.</summary>
        public event EventHandler ScrolledToEnd;

        public ScrollerViewProvider ViewProvider { get; private set; }

        public bool IsVertical => Orientation == Orientation.Vertical;

        /// <summary>False while the handle is dragged, so the list's scrolling does not move it back.</summary>
        public bool ShouldUpdateHandlePosition => _handle != null && !_manuallyChangingPosition && _recyclerView?.ChildCount > 0;

        public void SetViewProvider(ScrollerViewProvider viewProvider)
        {
            // The old bubble and handle views are dropped, so swapping providers does not stack
            // them.
            RemoveAllViews();
            ViewProvider = viewProvider;
            viewProvider.Scroller = this;
            _bubble = viewProvider.ProvideBubbleView(this);
            _handle = viewProvider.ProvideHandleView(this);
            _bubbleTextView = viewProvider.ProvideBubbleTextView();
            AddView(_bubble);
            AddView(_handle);
            _handle.Touch += Handle_Touch;
        }

        /// <summary>Attaches the list, or measures it again after its items changed.</summary>
        public void SetRecyclerView(RecyclerView recyclerView)
        {
            // The listener is added only when the list changes, so calling this again for the same
            // list after its data changed does not register it twice.
            if (_recyclerView != recyclerView)
            {
                _recyclerView = recyclerView;
                recyclerView.AddOnScrollListener(_scrollListener);
            }
            // _recyclerView is assigned before this call, because InvalidateVisibility reads it
            // without a null check.
            InvalidateVisibility();
            if (ShouldUpdateHandlePosition)
            {
                _scrollListener.UpdateHandlePosition(recyclerView);
            }
        }

        /// <summary>Moves the handle and the bubble to a relative position, 0 at the top and 1 at the bottom.</summary>
        public void SetScrollerPosition(float relativePos)
        {
            // GetRelativeTouchPosition divides by the handle's travel, which is zero before layout
            // or when the handle fills the scroller, and that gives NaN or infinity.
            if (float.IsNaN(relativePos) || float.IsInfinity(relativePos))
            {
                return;
            }
            if (IsVertical)
            {
                _bubble.Y = InRange(0, Height - _bubble.Height, relativePos * (Height - _handle.Height) + ViewProvider.GetBubbleOffset());
                // With Height 1000 and a handle 100 tall, 0.5 places the handle at 450; the bubble
                // gets the same travel plus the provider's offset, and both are clamped inside the
                // scroller.
                _handle.Y = InRange(0, Height - _handle.Height, relativePos * (Height - _handle.Height));
            }
            else
            {
                _bubble.X = InRange(0, Width - _bubble.Width, relativePos * (Width - _handle.Width) + ViewProvider.GetBubbleOffset());
                _handle.X = InRange(0, Width - _handle.Width, relativePos * (Width - _handle.Width));
            }
        }

        private void Handle_Touch(object sender, TouchEventArgs e)
        {
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    // While this is set, ShouldUpdateHandlePosition is false, so the list's own
                    // scroll events leave the handle where the finger put it.
                    _manuallyChangingPosition = true;
                    ViewProvider.OnHandleGrabbed();
                    break;
                case MotionEventActions.Move:
                    var relativePos = GetRelativeTouchPosition(e.Event);
                    SetScrollerPosition(relativePos);
                    SetRecyclerViewPosition(relativePos);
                    break;
                case MotionEventActions.Up:
                    _manuallyChangingPosition = false;
                    ViewProvider.OnHandleReleased();
                    break;
            }
            e.Handled = true;
        }

        private float GetRelativeTouchPosition(MotionEvent e)
        {
            if (IsVertical)
            {
                // The touch's distance from the scroller's top divided by the handle's travel, so
                // the top of the travel gives 0 and the bottom gives 1.
                return (e.RawY - Y) / (Height - _handle.Height);
            }
            return (e.RawX - X) / (Width - _handle.Width);
        }

        private void SetRecyclerViewPosition(float relativePos)
        {
            var adapter = _recyclerView?.GetAdapter();
            if (adapter == null || adapter.ItemCount == 0)
            {
                return;
            }
            var itemCount = adapter.ItemCount;
            // For 50 items, 0.5 gives item 25; 1.0 gives 50, which is clamped to 49; a touch above
            // the top gives a negative index, which is clamped to 0.
            var targetPos = (int)InRange(0, itemCount - 1, (int)(relativePos * itemCount));
            _recyclerView.ScrollToPosition(targetPos);
            if (adapter is ISectionTitleProvider provider)
            {
                _bubbleTextView.Text = provider.getSectionTitle(targetPos);
            }
            // Each move that lands on the last item raises ScrolledToEnd again.
            if (targetPos == itemCount - 1)
            {
                ScrolledToEnd?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Hidden while the list is empty or fits without scrolling.</summary>
        private void InvalidateVisibility()
        {
            var adapter = _recyclerView.GetAdapter();
            var scrollable = _recyclerView.CanScrollVertically(1) || _recyclerView.CanScrollVertically(-1);
            // Invisible rather than Gone keeps the scroller's space in the layout.
            Visibility = adapter == null || adapter.ItemCount == 0 || !scrollable ? ViewStates.Invisible : ViewStates.Visible;
        }

        private static float InRange(float min, float max, float value)
        {
            return Math.Min(Math.Max(min, value), max);
        }
    }
}

/*
 * Tracks a RecyclerView's scrolling and keeps a FastScroller's handle in step. Scroll-state
 * changes are turned into start and finish calls on the scroller's view provider. Each scroll
 * updates the handle from a 0-to-1 position when the scroller asks for it. That same position is
 * then passed on to any registered listeners.
 */
using System.Collections.Generic;

namespace Conductor
{
    public class RecyclerViewScrollListener : AndroidX.RecyclerView.Widget.RecyclerView.OnScrollListener
    {
        #region Constructor

        private FastScroller scroller;

        public RecyclerViewScrollListener(FastScroller scroller)
        {
            this.scroller = scroller;
        }

        #endregion

        #region Scrollbar update logic for scrollable widgets

        /// <summary>
        /// Starts at 0, which is RecyclerView's idle state, so the first drag counts as a start.
        /// </summary>
        private int oldScrollState;
        private List<IScrollerListener> listeners = new List<IScrollerListener>();

        public void AddScrollerListener(IScrollerListener listener)
        {
            listeners.Add(listener);
        }

        public override void OnScrollStateChanged(AndroidX.RecyclerView.Widget.RecyclerView recyclerView, int newScrollState)
        {
            base.OnScrollStateChanged(recyclerView, newScrollState);
            // Only changes between idle and moving fire callbacks. For example, going from
            // dragging to settling fires nothing.
            if (newScrollState == AndroidX.RecyclerView.Widget.RecyclerView.ScrollStateIdle && oldScrollState != AndroidX.RecyclerView.Widget.RecyclerView.ScrollStateIdle) {
                scroller.ViewProvider.OnScrollFinished();
            }
            else if (newScrollState != AndroidX.RecyclerView.Widget.RecyclerView.ScrollStateIdle && oldScrollState == AndroidX.RecyclerView.Widget.RecyclerView.ScrollStateIdle) {
                scroller.ViewProvider.OnScrollStarted();
            }
            oldScrollState = newScrollState;
        }

        public override void OnScrolled(AndroidX.RecyclerView.Widget.RecyclerView rv, int dx, int dy)
        {
            // The scroller can turn off these updates, for example while its own handle is being
            // dragged.
            if (scroller.ShouldUpdateHandlePosition)
            {
                UpdateHandlePosition(rv);
            }
        }

        public void UpdateHandlePosition(AndroidX.RecyclerView.Widget.RecyclerView rv)
        {
            if (rv == null) {
                return;
            }

            float relativePos;
            if (scroller.IsVertical) {
                var offset = rv.ComputeVerticalScrollOffset();
                var extent = rv.ComputeVerticalScrollExtent();
                var range = rv.ComputeVerticalScrollRange();
                // Offset over the scrollable distance gives 0 at the top and 1 at the end. With an
                // offset of 500, a range of 3000 and an extent of 1000, the result is 0.25. When
                // the content fits exactly, range equals extent and the float division gives NaN.
                relativePos = offset / (float)(range - extent);
            }
            else {
                var offset = rv.ComputeHorizontalScrollOffset();
                var extent = rv.ComputeHorizontalScrollExtent();
                var range = rv.ComputeHorizontalScrollRange();
                relativePos = offset / (float)(range - extent);
            }

            scroller.SetScrollerPosition(relativePos);
            // Listeners get the same value that was given to the scroller, after the scroller has
            // been updated.
            NotifyListeners(relativePos);
        }

        public void NotifyListeners(float relativePos)
        {
            foreach (var listener in listeners) {
                listener.OnScroll(relativePos);
            }
        }

        public interface IScrollerListener
        {
            void OnScroll(float relativePos);
        }

        #endregion
    }
}

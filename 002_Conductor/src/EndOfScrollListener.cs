/*
 * Runs the given action when a RecyclerView stops scrolling and cannot scroll further down, that
 * is, when the list settles at its bottom. Scrolls that end anywhere else do not trigger it.
 */
using System;
using AndroidX.RecyclerView.Widget;

namespace Conductor
{
    internal class EndOfScrollListener : RecyclerView.OnScrollListener
    {
        private readonly Action _onScrolledToEnd;

        public EndOfScrollListener(Action onScrolledToEnd)
        {
            _onScrolledToEnd = onScrolledToEnd;
        }

        public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
        {
            base.OnScrollStateChanged(recyclerView, newState);

            if (newState == RecyclerView.ScrollStateIdle &&
                !recyclerView.CanScrollVertically(1))
            {
               _onScrolledToEnd();
            }
        }
    }
}

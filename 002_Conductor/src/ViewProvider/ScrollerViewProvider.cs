/*
 * Base class for the views a FastScroller shows: subclasses supply the handle and bubble views
 * plus optional behaviors. The scroller forwards handle and scroll events here, and each event
 * goes first to the handle behavior, then to the bubble behavior. Scroller must be set before
 * Context or the view providers are used.
 */
namespace Conductor.ViewProvider
{
    public abstract class ScrollerViewProvider
    {
        /// <summary>
        /// Cached after the first non-null result from the matching Provide method.
        /// </summary>
        private IViewBehavior handleBehavior;
        private IViewBehavior bubbleBehavior;

        public abstract Android.Views.View ProvideHandleView(Android.Views.ViewGroup container);

        public abstract Android.Views.View ProvideBubbleView(Android.Views.ViewGroup container);

        public abstract Android.Widget.TextView ProvideBubbleTextView();

        public abstract int GetBubbleOffset();

        protected abstract IViewBehavior ProvideHandleBehavior();

        protected abstract IViewBehavior ProvideBubbleBehavior();

        public FastScroller Scroller { get; set; }

        /// <summary>
        /// Throws if Scroller has not been assigned yet.
        /// </summary>
        protected Android.Content.Context Context => Scroller.Context;

        /// <summary>
        /// Creates the behavior lazily on first use. A null result is not cached, so
        /// ProvideHandleBehavior runs again on every call; each event method below calls this
        /// twice.
        /// </summary>
        protected IViewBehavior GetHandleBehavior()
        {
            if (handleBehavior == null)
            {
                handleBehavior = ProvideHandleBehavior();
            }
            return handleBehavior;
        }

        protected IViewBehavior GetBubbleBehavior()
        {
            if (bubbleBehavior == null)
            {
                bubbleBehavior = ProvideBubbleBehavior();
            }
            return bubbleBehavior;
        }

        /// <summary>
        /// The handle behavior always runs before the bubble behavior, and a null behavior is
        /// skipped.
        /// </summary>
        public void OnHandleGrabbed()
        {
            if (GetHandleBehavior() != null)
            {
                GetHandleBehavior().OnHandleGrabbed();
            }
            if (GetBubbleBehavior() != null)
            {
                GetBubbleBehavior().OnHandleGrabbed();
            }
        }

        public void OnHandleReleased()
        {
            if (GetHandleBehavior() != null)
            {
                GetHandleBehavior().OnHandleReleased();
            }
            if (GetBubbleBehavior() != null)
            {
                GetBubbleBehavior().OnHandleReleased();
            }
        }

        public void OnScrollStarted()
        {
            if (GetHandleBehavior() != null)
            {
                GetHandleBehavior().OnScrollStarted();
            }
            if (GetBubbleBehavior() != null)
            {
                GetBubbleBehavior().OnScrollStarted();
            }
        }

        public void OnScrollFinished()
        {
            if (GetHandleBehavior() != null)
            {
                GetHandleBehavior().OnScrollFinished();
            }
            if (GetBubbleBehavior() != null)
            {
                GetBubbleBehavior().OnScrollFinished();
            }
        }
    }
}

/*
 * Builds the fast scroller's default handle and bubble views and reports how far the bubble is
 * offset from the handle. Size and margins are given in density-independent units and converted
 * with the display density. ProvideBubbleView must run before ProvideBubbleTextView,
 * GetBubbleOffset and ProvideBubbleBehavior, because all three read the bubble field.
 */
using Android.Graphics.Drawables;
using Android.Views;

using AndroidX.Core.Content;
using Conductor.Util;

namespace Conductor.ViewProvider
{
    class DefaultScrollerViewProvider : ScrollerViewProvider
    {
        protected View bubble;
        protected View handle;

        public override View ProvideHandleView(ViewGroup container)
        {
            handle = new View(Context);

            float density = Context.Resources.DisplayMetrics.Density;
            // Density converts dp to pixels; at density 2.0 the margin is 4 px.
            float handleMargin = density * 2;

            InsetDrawable drawable = new InsetDrawable(ContextCompat.GetDrawable(Context, Resource.Drawable.fastscroll_handle), 0, 0, 0, 0);
            FastScrollerUtils.setBackground(handle, drawable);

            // The handle is 11 by 45 dp along the scroll axis, swapped for horizontal scrolling;
            // at density 3.0 a vertical handle is 33 by 135 px.
            float handleWidth = Scroller.IsVertical ? density * 11 : density * 45;
            float handleHeight = Scroller.IsVertical ? density * 45 : density * 11;

            ViewGroup.MarginLayoutParams handleParams = new ViewGroup.MarginLayoutParams((int)handleWidth, (int)handleHeight);
            handleParams.SetMargins(0, 0, (int)handleMargin, 0);
            handle.LayoutParameters = handleParams;
            return handle;
        }

        public override View ProvideBubbleView(ViewGroup container)
        {
            bubble = LayoutInflater.From(Context)
                .Inflate(Resource.Layout.fastscroll_bubble, container, false);
            return bubble;
        }

        public override Android.Widget.TextView ProvideBubbleTextView()
        {
            // The bubble layout's root must itself be a TextView, or this cast throws.
            return (Android.Widget.TextView)bubble;
        }

        public override int GetBubbleOffset()
        {
            // The result is negative when the bubble is larger than half the handle; a handle 135
            // px tall and a bubble 100 px tall give 67.5 − 100 = −32.5, truncated to −32.
            return (int)(Scroller.IsVertical ? handle.Height / 2f - bubble.Height : handle.Width / 2f - bubble.Width);
        }

        protected override IViewBehavior ProvideHandleBehavior()
        {
            // A null behavior is skipped by the base class's event dispatch.
            return null;
        }

        protected override IViewBehavior ProvideBubbleBehavior()
        {
            // Pivots of 1 place the scale origin at the bubble's bottom-right corner.
            return new DefaultBubbleBehavior(new VisibilityAnimationManager.Builder(bubble).WithPivotX(1f).WithPivotY(1f).Build());
        }
    }
}

// Stand-in for AndroidX layouts: CardView, ConstraintLayout, CoordinatorLayout and Transitions.
using Android.Content;
using Android.Views;
using Android.Widget;

namespace AndroidX.CardView.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context)
        {
        }
    }
}

namespace AndroidX.ConstraintLayout.Widget
{
    public class ConstraintLayout : ViewGroup
    {
        public ConstraintLayout(Context context) : base(context)
        {
        }

        /// <summary>The layout resource of the constraints last applied, or 0 for the view's own.</summary>
        internal int AppliedLayout { get; set; }
    }

    /// <summary>A layout's constraints: which layout they were cloned from.</summary>
    public class ConstraintSet : Java.Lang.Object
    {
        /// <summary>The layout resource cloned, or, cloned from a view, that of the constraints it has now (0 for its own).</summary>
        public int LayoutResId { get; private set; }

        public void Clone(ConstraintLayout constraintLayout)
        {
            LayoutResId = constraintLayout.AppliedLayout;
        }

        public void Clone(Context context, int constraintLayoutId)
        {
            LayoutResId = constraintLayoutId;
        }

        public void ApplyTo(ConstraintLayout constraintLayout)
        {
            constraintLayout.AppliedLayout = LayoutResId;
        }
    }
}

namespace AndroidX.CoordinatorLayout.Widget
{
    public class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context context) : base(context)
        {
        }
    }
}

namespace AndroidX.Transitions
{
    public static class TransitionManager
    {
        public static void BeginDelayedTransition(ViewGroup sceneRoot)
        {
        }
    }
}

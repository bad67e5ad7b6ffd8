/*
 * Draws a six-tick range selector and turns touches into thumb moves. EnsureLayout runs at the
 * start of every draw and every touch. It builds the bar and both thumbs the first time and again
 * whenever the width changes; otherwise it puts idle thumbs back at mLeftIndex and mRightIndex. A
 * gesture goes Down, Move, Up: Down presses a thumb and starts a growing-pin animation, Move
 * clamps the thumb and recomputes the indices, and Up snaps it to a tick and shrinks the pin.
 * UpdateIndices is the only place the indices change and the listener is called.
 */
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Conductor.Components.RangeBar
{
    /// <summary>
    /// A bar of evenly spaced ticks with two thumbs that select the ticks from mLeftIndex to
    /// mRightIndex. A thumb is dragged and snaps to the nearest tick on release; the listener is
    /// told of each change.
    /// </summary>
    class RangeBar : View
    {
        private const int TickCount = 6;
        private const float TickHeightDP = 1;
        private const float BarWeightDP = 2;
        private const float ExpandedPinRadiusDP = 12;
        /// <summary>
        /// Indexed by tick from 0 to TickCount - 1, so it holds one label for each of the TickCount
        /// ticks.
        /// </summary>
        private static readonly string[] TickLabels = { "1", "2", "3", "4", "5", "-" };

        /// <summary>The radius of a thumb, in dp.</summary>
        public float mThumbRadiusDP = 12;

        /// <summary>How far above the bar a pressed thumb's pin rises.</summary>
        public float mPinPadding;

        public int mLeftIndex;
        /// <summary>
        /// Starts at the last tick, so by default the range covers the whole bar.
        /// </summary>
        public int mRightIndex = TickCount - 1;

        private Bar mBar;
        private PinView mLeftThumb;
        private PinView mRightThumb;
        private IOnRangeBarChangeListener mListener;
        /// <summary>
        /// -1 matches no real width, so the first EnsureLayout always builds the bar.
        /// </summary>
        private int mLaidOutWidth = -1;

        public RangeBar(Context context) : this(context, null)
        {
        }

        public RangeBar(Context context, IAttributeSet attrs) : base(context)
        {
            // 16 dp converted to pixels with the screen density.
            mPinPadding = 16 * context.Resources.DisplayMetrics.Density;
            Touch += RangeBar_Touch;
        }

        public void setOnRangeBarChangeListener(IOnRangeBarChangeListener listener)
        {
            mListener = listener;
        }

        /// <summary>
        /// Builds the bar and the thumbs for the view's width, and puts the thumbs at the current
        /// indices (which may have been set from outside) unless one is being dragged.
        /// </summary>
        private void EnsureLayout()
        {
            // Thumbs held by a finger are left alone, so an index set from outside does not yank a
            // thumb in the middle of a drag.
            if (mLaidOutWidth == Width && mBar != null)
            {
                if (!mLeftThumb.IsPressed && !mRightThumb.IsPressed)
                {
                    MoveToIndex(mLeftThumb, mLeftIndex);
                    MoveToIndex(mRightThumb, mRightIndex);
                }
                return;
            }
            mLaidOutWidth = Width;
            var density = Context.Resources.DisplayMetrics.Density;
            // The thumb's radius in pixels is kept free at each end, so a thumb on the first or
            // last tick is not clipped.
            var margin = mThumbRadiusDP * density;
            var y = Height / 2f;
            mBar = new Bar(Context, margin, y, Width - 2 * margin, TickCount, TickHeightDP * density, Color.Gray, BarWeightDP * density,
                Color.Gray, true, Color.Gray, Color.White, null, TickLabels, "", 12);
            mLeftThumb = new PinView(Context, y, mThumbRadiusDP, Color.White, Color.Black);
            mRightThumb = new PinView(Context, y, mThumbRadiusDP, Color.White, Color.Black);
            MoveToIndex(mLeftThumb, mLeftIndex);
            MoveToIndex(mRightThumb, mRightIndex);
        }

        private void MoveToIndex(PinView thumb, int index)
        {
            // With the bar's ends at 24 and 274, the five gaps are 50 apart and index 2 lands at
            // 124.
            var tickDistance = (mBar.getRightX() - mBar.getLeftX()) / (TickCount - 1);
            thumb.setX(mBar.getLeftX() + index * tickDistance);
            thumb.Value = TickLabels[index];
        }

        protected override void OnDraw(Canvas canvas)
        {
            EnsureLayout();
            mBar.draw(canvas);
            mBar.drawTicks(canvas, ExpandedPinRadiusDP, mRightThumb, mLeftThumb);
            mLeftThumb.draw(canvas);
            mRightThumb.draw(canvas);
        }

        private void RangeBar_Touch(object sender, TouchEventArgs e)
        {
            EnsureLayout();
            var x = e.Event.GetX();
            var y = e.Event.GetY();
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    OnActionDown(x, y);
                    break;
                case MotionEventActions.Move:
                    OnActionMove(x);
                    break;
                case MotionEventActions.Up:
                    OnActionUp();
                    break;
            }
            // Every touch is consumed, so the view keeps receiving the Move and Up events of the
            // gesture.
            e.Handled = true;
        }

        /// <summary>Presses the thumb under the touch, or else the one nearer to it.</summary>
        private void OnActionDown(float x, float y)
        {
            PinView thumb;
            if (mLeftThumb.isInTargetZone(x, y))
            {
                thumb = mLeftThumb;
            }
            else if (mRightThumb.isInTargetZone(x, y))
            {
                thumb = mRightThumb;
            }
            else
            {
                // The strict comparison gives ties to the right thumb: with thumbs at 50 and 150,
                // a touch at 100 takes the right one.
                thumb = System.Math.Abs(x - mLeftThumb.GetX()) < System.Math.Abs(x - mRightThumb.GetX()) ? mLeftThumb : mRightThumb;
            }
            PressPin(thumb);
            // Jumps the pressed thumb straight to the touch point.
            OnActionMove(x);
        }

        /// <summary>Moves the pressed thumb, kept on the bar and off the other side of the other thumb.</summary>
        private void OnActionMove(float x)
        {
            var thumb = mLeftThumb.IsPressed ? mLeftThumb : mRightThumb.IsPressed ? mRightThumb : null;
            if (thumb == null)
            {
                return;
            }
            // Each thumb is bounded by the bar's end on its outer side and by the other thumb on
            // its inner side, so the two may meet on one tick but never cross.
            var min = thumb == mLeftThumb ? mBar.getLeftX() : mLeftThumb.GetX();
            var max = thumb == mLeftThumb ? mRightThumb.GetX() : mBar.getRightX();
            thumb.setX(System.Math.Min(System.Math.Max(x, min), max));
            // This runs during the drag, so the listener hears of each new nearest tick before the
            // finger is lifted.
            UpdateIndices();
            Invalidate();
        }

        private void OnActionUp()
        {
            foreach (var thumb in new[] { mLeftThumb, mRightThumb })
            {
                if (thumb.IsPressed)
                {
                    // Snaps the thumb onto its nearest tick before releasing it.
                    thumb.setX(mBar.getNearestTickCoordinate(thumb));
                    ReleasePin(thumb);
                }
            }
            UpdateIndices();
            Invalidate();
        }

        private void UpdateIndices()
        {
            var left = mBar.getNearestTickIndex(mLeftThumb);
            var right = mBar.getNearestTickIndex(mRightThumb);
            mLeftThumb.Value = TickLabels[left];
            mRightThumb.Value = TickLabels[right];
            // The labels are refreshed on every call, but the listener fires only when an index
            // actually changes.
            if (left == mLeftIndex && right == mRightIndex)
            {
                return;
            }
            mLeftIndex = left;
            mRightIndex = right;
            mListener?.OnRangeChangeListener(this, mLeftIndex, mRightIndex, TickLabels[mLeftIndex], TickLabels[mRightIndex]);
        }

        private void PressPin(PinView thumb)
        {
            // The thumb counts as pressed from here, before the pin animation starts, so moves
            // that arrive during the animation already apply to it.
            thumb.press();
            var animator = ValueAnimator.OfFloat(0, ExpandedPinRadiusDP);
            animator.AddUpdateListener(new PressAnimatorUpdateListener(this, thumb));
            animator.Start();
        }

        private void ReleasePin(PinView thumb)
        {
            var animator = ValueAnimator.OfFloat(ExpandedPinRadiusDP, 0);
            animator.AddUpdateListener(new ReleaseAnimatorUpdateListener(this, thumb));
            animator.Start();
            thumb.release();
        }
    }
}

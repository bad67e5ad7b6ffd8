/*
 * Updates a RangeBar thumb on each frame of its press animation, growing the pin padding from zero
 * to the bar's full padding and redrawing the bar.
 */
using Android.Animation;

namespace Conductor.Components.RangeBar
{
    // Listener for the Thumb press animation
    class PressAnimatorUpdateListener : Java.Lang.Object, ValueAnimator.IAnimatorUpdateListener
    {
        private readonly RangeBar rangeBar;
        private readonly PinView thumb;

        public PressAnimatorUpdateListener(RangeBar rangeBar, PinView thumb)
        {
            this.rangeBar = rangeBar;
            this.thumb = thumb;
        }

        public void OnAnimationUpdate(ValueAnimator animation)
        {
            float scale = rangeBar.mThumbRadiusDP;
            float padding = rangeBar.mPinPadding;

            // AnimatedValue must hold a float, so the animator has to be built with float values;
            // that value becomes the thumb size.
            scale = (float)animation.AnimatedValue;
            // Padding rises with progress; with padding 10 and fraction 0.25 the thumb gets 2.5.
            thumb.setSize(scale, padding * animation.AnimatedFraction);
            rangeBar.Invalidate();
        }
    }
}

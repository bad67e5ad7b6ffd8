/*
 * Updates a RangeBar thumb on each frame of its release animation, shrinking the pin padding from
 * the bar's full padding to zero and redrawing the bar.
 */
using Android.Animation;

namespace Conductor.Components.RangeBar
{
    // Listener for the Thumb release animation
    class ReleaseAnimatorUpdateListener : Java.Lang.Object, ValueAnimator.IAnimatorUpdateListener
    {
        private readonly RangeBar rangeBar;
        private readonly PinView thumb;

        public ReleaseAnimatorUpdateListener(RangeBar rangeBar, PinView thumb)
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
            // Padding falls as the animation runs; with padding 10 and fraction 0.25 the thumb
            // gets 10 - 2.5 = 7.5, the reverse of the press listener.
            thumb.setSize(scale, padding - padding * animation.AnimatedFraction);
            rangeBar.Invalidate();
        }
    }
}

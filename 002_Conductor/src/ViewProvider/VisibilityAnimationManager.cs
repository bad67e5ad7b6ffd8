/*
 * Animates a view in and out: Show cancels any pending hide and plays the show animation only if
 * the view is invisible, while Hide plays a delayed hide animation that finally makes the view
 * invisible. Both animators are inflated from animator resources and aimed at the view. Scaling
 * pivots are stored as fractions of the view's measured size and are recomputed before each
 * animation, because the size may be zero when the view is first created. Instances are made
 * through Builder, whose defaults are the fastscroll show and hide animations, a 1000 ms hide
 * delay and a centred pivot.
 */
using Android.Animation;
using Android.Views;

namespace Conductor.ViewProvider
{
    class VisibilityAnimationManager
    {
        protected View view;
        protected AnimatorSet hideAnimator;
        protected AnimatorSet showAnimator;
        private readonly float pivotXRelative;
        private readonly float pivotYRelative;

        /// <summary>
        /// hideDelay is in milliseconds and applies only to the hide animator.
        /// </summary>
        protected VisibilityAnimationManager(
                View view, int showAnimatorResource, int hideAnimatorResource,
                float pivotXRelative, float pivotYRelative, int hideDelay)
        {
            this.view = view;
            this.pivotXRelative = pivotXRelative;
            this.pivotYRelative = pivotYRelative;
            this.hideAnimator = (AnimatorSet)AnimatorInflater.LoadAnimator(view.Context, hideAnimatorResource);
            this.hideAnimator.StartDelay = hideDelay;
            this.hideAnimator.SetTarget(view);
            this.showAnimator = (AnimatorSet)AnimatorInflater.LoadAnimator(view.Context, showAnimatorResource);
            this.showAnimator.SetTarget(view);
            // Only the hide animator gets the listener, because only hiding must end with the view
            // set to Invisible.
            this.hideAnimator.AddListener(new _AnimatorListenerAdapter(this));
            // The view may not be measured yet, so this pivot can be 0 until the next Show or Hide
            // updates it.
            UpdatePivot();
        }

        /// <summary>
        /// Cancelling first stops a delayed or running hide. If that leaves the view still Visible,
        /// nothing more happens; a Gone view is never shown by this method.
        /// </summary>
        public void Show()
        {
            hideAnimator.Cancel();
            if (view.Visibility == ViewStates.Invisible)
            {
                view.Visibility = ViewStates.Visible;
                UpdatePivot();
                showAnimator.Start();
            }
        }

        public void Hide()
        {
            // Each call restarts the hide animator, so the delay is counted again from the last
            // release.
            UpdatePivot();
            hideAnimator.Start();
        }

        protected void UpdatePivot()
        {
            // A fraction of 1 on a view 200 px wide puts PivotX at 200, the right edge.
            view.PivotX = pivotXRelative * view.MeasuredWidth;
            view.PivotY = pivotYRelative * view.MeasuredHeight;
        }

        /// <summary>
        /// Fluent builder; each With method overwrites one default and returns the builder, so
        /// calls can be chained in any order before Build.
        /// </summary>
        public abstract class AbsBuilder <T> where T : VisibilityAnimationManager
        {
            public AbsBuilder(View view)
            {
                this.view = view;
            }

            public AbsBuilder <T> WithShowAnimator(int showAnimatorResource)
            {
                this.showAnimatorResource = showAnimatorResource;
                return this;
            }

            public AbsBuilder <T> WithHideAnimator(int hideAnimatorResource)
            {
                this.hideAnimatorResource = hideAnimatorResource;
                return this;
            }

            public AbsBuilder <T> WithHideDelay(int hideDelay)
            {
                this.hideDelay = hideDelay;
                return this;
            }

            public AbsBuilder <T> WithPivotX(float pivotX)
            {
                this.pivotX = pivotX;
                return this;
            }

            public AbsBuilder <T> WithPivotY(float pivotY)
            {
                this.pivotY = pivotY;
                return this;
            }

            public abstract T Build();

            protected View view;
            protected int showAnimatorResource = Resource.Animation.fastscroll__default_show;
            protected int hideAnimatorResource = Resource.Animation.fastscroll__default_hide;
            protected int hideDelay = 1000;
            protected float pivotX = 0.5f;
            protected float pivotY = 0.5f;
        }


        public class Builder : AbsBuilder <VisibilityAnimationManager>
        {
            public Builder(View view) : base(view)
            {
                //nothing to do
            }

            public override VisibilityAnimationManager Build()
            {
                return new VisibilityAnimationManager(view, showAnimatorResource, hideAnimatorResource, pivotX, pivotY, hideDelay);
            }
        }

        /// <summary>
        /// Android calls OnAnimationEnd even after a cancel, so the flag keeps a cancelled hide
        /// from making the view invisible; it is cleared after every end so the next hide runs
        /// normally.
        /// </summary>
        class _AnimatorListenerAdapter : AnimatorListenerAdapter
        {
            bool wasCanceled;

            VisibilityAnimationManager visibilityAnimationManager;

            public _AnimatorListenerAdapter(VisibilityAnimationManager visibilityAnimationManager)
            {
                this.visibilityAnimationManager = visibilityAnimationManager;
            }

            public override void OnAnimationEnd(Animator animation)
            {
                base.OnAnimationEnd(animation);
                if (!wasCanceled)
                {
                    visibilityAnimationManager.view.Visibility = ViewStates.Invisible;
                }
                wasCanceled = false;
            }

            public override void OnAnimationCancel(Animator animation)
            {
                base.OnAnimationCancel(animation);
                wasCanceled = true;
            }
        }
    }
}

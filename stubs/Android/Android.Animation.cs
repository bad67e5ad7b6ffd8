// Stand-in for Android: Android.Animation. Animations take no time here: the host ends them.
using System.Collections.Generic;
using Android.Content;

namespace Android.Animation
{
    public abstract class Animator : Java.Lang.Object
    {
        private readonly List<IAnimatorListener> _listeners = new List<IAnimatorListener>();

        public long StartDelay { get; set; }
        public bool IsRunning { get; private set; }
        public Java.Lang.Object Target { get; private set; }

        public void AddListener(IAnimatorListener listener)
        {
            _listeners.Add(listener);
        }

        public void SetTarget(Java.Lang.Object target)
        {
            Target = target;
        }

        public virtual void Start()
        {
            // StartDelay is kept but never waited on here, unlike Android, which starts the
            // animation only after that delay.
            IsRunning = true;
        }

        /// <summary>A running animation is told of the cancel, then of its end.</summary>
        public virtual void Cancel()
        {
            if (!IsRunning)
            {
                return;
            }
            foreach (var listener in _listeners.ToArray())
            {
                listener.OnAnimationCancel(this);
            }
            End();
        }

        public virtual void End()
        {
            if (!IsRunning)
            {
                return;
            }
            IsRunning = false;
            foreach (var listener in _listeners.ToArray())
            {
                listener.OnAnimationEnd(this);
            }
        }

        public interface IAnimatorListener : Android.Runtime.IJavaObject
        {
            void OnAnimationCancel(Animator animation);

            void OnAnimationEnd(Animator animation);
        }
    }

    public sealed class AnimatorSet : Animator
    {
    }

    public static class AnimatorInflater
    {
        public static Animator LoadAnimator(Context context, int id)
        {
            // Ignores the resource id and gives an empty AnimatorSet; Android inflates the
            // animator that the resource describes.
            return new AnimatorSet();
        }
    }

    public class ValueAnimator : Animator
    {
        private readonly List<IAnimatorUpdateListener> _updateListeners = new List<IAnimatorUpdateListener>();
        private float[] _values = new float[0];

        public Java.Lang.Object AnimatedValue { get; protected set; }
        public float AnimatedFraction { get; protected set; }

        public static ValueAnimator OfFloat(params float[] values)
        {
            return new ValueAnimator { _values = values };
        }

        public void AddUpdateListener(IAnimatorUpdateListener listener)
        {
            _updateListeners.Add(listener);
        }

        /// <summary>Goes straight to the last value, tells the update listeners, then ends.</summary>
        public override void Start()
        {
            base.Start();
            AnimatedFraction = 1;
            AnimatedValue = _values.Length > 0 ? Java.Lang.Object.Box(_values[_values.Length - 1]) : null;
            foreach (var listener in _updateListeners.ToArray())
            {
                listener.OnAnimationUpdate(this);
            }
            End();
        }

        public interface IAnimatorUpdateListener : Android.Runtime.IJavaObject
        {
            void OnAnimationUpdate(ValueAnimator animation);
        }
    }

    public abstract class AnimatorListenerAdapter : Java.Lang.Object, Animator.IAnimatorListener
    {
        public virtual void OnAnimationCancel(Animator animation)
        {
        }

        public virtual void OnAnimationEnd(Animator animation)
        {
        }
    }
}

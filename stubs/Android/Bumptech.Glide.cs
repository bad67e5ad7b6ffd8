// Stand-in for Glide (Bumptech.Glide): a request records its source on the ImageView it goes into.
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Bumptech.Glide.Load;
using Bumptech.Glide.Load.Engine.BitmapRecycle;

namespace Bumptech.Glide
{
    public class Glide : Java.Lang.Object
    {
        private static readonly Glide _instance = new Glide();

        private Glide()
        {
        }

        public IBitmapPool BitmapPool { get; } = new LruBitmapPool();

        public static Glide Get(Context context)
        {
            return _instance;
        }

        /// <summary>
        /// Each With overload ignores its argument and returns a new RequestManager every call,
        /// tied to no lifecycle, unlike Glide, which binds the manager to the given context, view,
        /// fragment or activity.
        /// </summary>
        public static RequestManager With(Context context)
        {
            return new RequestManager();
        }

        public static RequestManager With(View view)
        {
            return new RequestManager();
        }

        public static RequestManager With(AndroidX.Fragment.App.Fragment fragment)
        {
            return new RequestManager();
        }

        public static RequestManager With(AndroidX.Fragment.App.FragmentActivity activity)
        {
            return new RequestManager();
        }

        private sealed class LruBitmapPool : Java.Lang.Object, IBitmapPool
        {
            public Bitmap Get(int width, int height, Bitmap.Config config)
            {
                // Always allocates a fresh bitmap and keeps nothing, unlike Glide's LruBitmapPool,
                // which hands back pooled bitmaps of a matching size and config when it has them.
                return new Bitmap(width, height, config);
            }
        }
    }

    public class RequestManager : Java.Lang.Object
    {
        internal RequestManager()
        {
        }

        public RequestBuilder Load(string @string)
        {
            return new RequestBuilder(@string);
        }

        public RequestBuilder Load(byte[] model)
        {
            return new RequestBuilder(model);
        }

        /// <summary>Cancels what the view was loading and clears it.</summary>
        public void Clear(View view)
        {
            ((ImageView)view).Source = null;
        }

        /// <summary>A resource id (an Integer or an int) or any other model.</summary>
        public RequestBuilder Load(Java.Lang.Object model)
        {
            return new RequestBuilder(model);
        }
    }

    /// <summary>A load request: its source and options; Into hands the source to the view.</summary>
    public class RequestBuilder : Java.Lang.Object
    {
        internal RequestBuilder(object model)
        {
            Model = model;
        }

        public object Model { get; }
        public bool IsFitCenter { get; private set; }

        public RequestBuilder FitCenter()
        {
            IsFitCenter = true;
            return this;
        }

        public int PlaceholderId { get; private set; }
        public int ErrorId { get; private set; }
        public Load.ITransformation Transformation { get; private set; }
        public Java.Lang.Object TransitionOptions { get; private set; }

        public RequestBuilder Placeholder(int resourceId)
        {
            PlaceholderId = resourceId;
            return this;
        }

        public RequestBuilder Error(int resourceId)
        {
            ErrorId = resourceId;
            return this;
        }

        public RequestBuilder Transform(Load.ITransformation transformation)
        {
            Transformation = transformation;
            return this;
        }

        public RequestBuilder Transition(Java.Lang.Object transitionOptions)
        {
            TransitionOptions = transitionOptions;
            return this;
        }

        /// <summary>The view shows the model: a resource id as an int, a URL, or the bytes.</summary>
        public void Into(ImageView view)
        {
            // Sets the source at once and on the calling thread, ignoring the recorded
            // placeholder, error, transformation, FitCenter and transition, unlike Glide, which
            // loads and decodes the model asynchronously and applies those options.
            view.Source = Model is Java.Lang.Integer id ? id.Value : Model;
        }
    }
}

namespace Bumptech.Glide.Load
{
    public interface IKey : Android.Runtime.IJavaObject
    {
        void UpdateDiskCacheKey(Java.Security.MessageDigest messageDigest);
    }

    public interface ITransformation : IKey
    {
        Engine.IResource Transform(Context context, Engine.IResource resource, int outWidth, int outHeight);
    }
}

namespace Bumptech.Glide.Load.Engine
{
    public interface IResource : Android.Runtime.IJavaObject
    {
        Java.Lang.Object Get();
    }
}

namespace Bumptech.Glide.Load.Engine.BitmapRecycle
{
    public interface IBitmapPool : Android.Runtime.IJavaObject
    {
        /// <summary>A mutable bitmap of that size and config.</summary>
        Bitmap Get(int width, int height, Bitmap.Config config);
    }
}

namespace Bumptech.Glide.Load.Resource.Bitmap
{
    public class BitmapResource : Java.Lang.Object, Engine.IResource
    {
        private readonly Android.Graphics.Bitmap _bitmap;

        private BitmapResource(Android.Graphics.Bitmap bitmap)
        {
            _bitmap = bitmap;
        }

        public static BitmapResource Obtain(Android.Graphics.Bitmap bitmap, IBitmapPool bitmapPool)
        {
            // The pool is ignored; Glide's BitmapResource keeps it so the bitmap can go back to
            // the pool when recycled.
            return bitmap == null ? null : new BitmapResource(bitmap);
        }

        public Java.Lang.Object Get()
        {
            return _bitmap;
        }
    }
}

namespace Bumptech.Glide.Util
{
    public sealed class Util : Java.Lang.Object
    {
        private Util()
        {
        }

        /// <summary>Both positive, or Target.SIZE_ORIGINAL (int.MinValue).</summary>
        public static bool IsValidDimensions(int width, int height)
        {
            return IsValidDimension(width) && IsValidDimension(height);
        }

        private static bool IsValidDimension(int dimen)
        {
            return dimen > 0 || dimen == int.MinValue;
        }
    }
}

namespace Bumptech.Glide.Load.Resource.Drawable
{
    public class DrawableTransitionOptions : Java.Lang.Object
    {
        public bool CrossFade { get; private set; }

        public static DrawableTransitionOptions WithCrossFade()
        {
            return new DrawableTransitionOptions { CrossFade = true };
        }
    }
}

using Android.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Load.Resource.Drawable;
using Wasabeef.Glide.Transformations;

namespace Conductor.Util
{
    /// <summary>The options the app's image loads share. Each one changes the builder it is given and returns it.</summary>
    public static class GlideUtility
    {
        /// <summary>A placeholder cover in turn (CoverUtil's cycle), shown while loading and when the load fails: small art, or the big covers for grids.</summary>
        public static RequestBuilder Placeholder(this RequestBuilder builder, bool small = true)
        {
            var image = small ? CoverUtil.GetSmallRandomAlbumCover() : CoverUtil.GetRandomAlbumCover();
            return builder.Placeholder(image).Error(image);
        }

        /// <summary>A genre placeholder.</summary>
        public static RequestBuilder GenrePlaceholder(this RequestBuilder builder)
        {
            var image = CoverUtil.GetRandomGenreImage();
            return builder.Placeholder(image).Error(image);
        }

        public static RequestBuilder CrossFade(this RequestBuilder builder)
        {
            return builder.Transition(DrawableTransitionOptions.WithCrossFade());
        }

        public static RequestBuilder Blur(this RequestBuilder builder)
        {
            return builder.Transform(new BlurTransformation());
        }

        /// <summary>Loads image bytes or a URL.</summary>
        public static RequestBuilder Load(RequestManager manager, object source)
        {
            return source is byte[] bytes ? manager.Load(bytes) : manager.Load((string)source);
        }

        /// <summary>Stops what the view was loading and empties it, so a stale cover never stays behind.</summary>
        public static void ClearImage(ImageView view)
        {
            Glide.With(view).Clear(view);
        }
    }
}

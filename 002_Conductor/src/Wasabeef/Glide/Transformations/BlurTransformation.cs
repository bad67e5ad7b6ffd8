/*
 * A Glide bitmap transformation that downsamples an image and then blurs it. The public Transform
 * checks the target size and treats Target.SIZE_ORIGINAL as the source size. It then hands the
 * bitmap to the protected overload, which draws it scaled down by sampling into a pooled ARGB_8888
 * bitmap. That bitmap is blurred with RenderScript, falling back to the stack blur in FastBlur.
 * Equality, hash code and disk cache key are all built from radius and sampling, so Glide treats
 * instances with the same pair as one transformation and caches their output under one key.
 */
using System;
using Android.Renderscripts;
using Bumptech.Glide.Load.Engine;
using Bumptech.Glide.Load.Engine.BitmapRecycle;
using Java.IO;
using Java.Security;
using Android.Content;
using Android.Graphics;
using Wasabeef.Glide.Transformations.Internal;
using Java.Lang;
using Android.Text;
using Android.OS;
using Bumptech.Glide;
using Bumptech.Glide.Load;
using Util = Bumptech.Glide.Util.Util;

namespace Wasabeef.Glide.Transformations
{
    public class BlurTransformation : Java.Lang.Object, ITransformation
    {
        /// <summary>
        /// Part of ID, so changing it changes every hash code and cache key.
        /// </summary>
        private const int VERSION = 1;
        /// <summary>
        /// Default radius; RenderScript's blur intrinsic accepts radii up to 25.
        /// </summary>
        private const int MAX_RADIUS = 25;
        /// <summary>
        /// Sampling 1 keeps full size; sampling 4 would draw a 400×300 image into 100×75 before
        /// blurring.
        /// </summary>
        private const int DEFAULT_DOWN_SAMPLING = 1;

        private static readonly string ID = "jp.wasabeef.glide.transformations.BlurTransformation." + VERSION;

        private readonly int radius;
        private readonly int sampling;

        public BlurTransformation() : this(MAX_RADIUS, DEFAULT_DOWN_SAMPLING)
        {
        }

        public BlurTransformation(int radius) : this(radius, DEFAULT_DOWN_SAMPLING)
        {
        }

        public BlurTransformation(int radius, int sampling)
        {
            this.radius = radius;
            this.sampling = sampling;
        }

        public IResource Transform(Context context, IResource resource, int outWidth, int outHeight)
        {
            // Fails for sizes that are zero or negative unless they equal Target.SIZE_ORIGINAL.
            if (!Util.IsValidDimensions(outWidth, outHeight))
            {
                throw new IllegalArgumentException(
                    "Cannot apply transformation on width: " + outWidth + " or height: " + outHeight
                    + " less than or equal to zero and not Target.SIZE_ORIGINAL");
            }

            IBitmapPool pool = Bumptech.Glide.Glide.Get(context).BitmapPool;
            var source = (Bitmap)resource.Get();

            // int.MinValue is Glide's Target.SIZE_ORIGINAL, meaning the source's own size.
            int width = outWidth == int.MinValue ? source.Width : outWidth;
            int height = outHeight == int.MinValue ? source.Height : outHeight;

            Bitmap bitmap = Transform(context.ApplicationContext, pool, source, width, height);

            IResource result;
            // If the blur returned the source bitmap itself, the incoming resource is reused;
            // otherwise the new bitmap is wrapped in a resource tied to the pool.
            if (source.Equals(bitmap))
            {
                result = resource;
            }
            else
            {
                result = Bumptech.Glide.Load.Resource.Bitmap.BitmapResource.Obtain(bitmap, pool);
            }

            return result;
        }

        private void SetCanvasBitmapDensity(Bitmap toTransform, Bitmap canvasBitmap)
        {
            canvasBitmap.Density = toTransform.Density;
        }

        protected Bitmap Transform(Context context,
                                   IBitmapPool pool,
                                   Bitmap toTransform,
                                   int outWidth,
                                   int outHeight)
        {
            int width = toTransform.Width;
            int height = toTransform.Height;
            // Integer division: a 1001×801 source at sampling 2 gives a 500×400 target.
            int scaledWidth = width / sampling;
            int scaledHeight = height / sampling;

            Bitmap bitmap = pool.Get(scaledWidth, scaledHeight, Bitmap.Config.Argb8888);

            // Matching densities keeps DrawBitmap from rescaling by density, so only the explicit
            // 1/sampling scale applies.
            SetCanvasBitmapDensity(toTransform, bitmap);
            var canvas = new Canvas(bitmap);
            canvas.Scale(1 / (float)sampling, 1 / (float)sampling);
            var paint = new Paint();
            // Filtering smooths the downscale instead of picking the nearest pixels.
            paint.Flags = PaintFlags.FilterBitmap;
            canvas.DrawBitmap(toTransform, 0, 0, paint);

            // API level 18 is the first level where the RenderScript path is tried; below it the
            // stack blur runs directly.
            if ((int)Build.VERSION.SdkInt >= 18)
            {
                try
                {
                    bitmap = RSBlur.Blur(context, bitmap, radius);
                }
                catch (Java.Lang.RuntimeException)
                {
                    // Passing true makes FastBlur blur the pooled bitmap in place.
                    bitmap = FastBlur.Blur(bitmap, radius, true);
                }
            }
            else
            {
                bitmap = FastBlur.Blur(bitmap, radius, true);
            }

            return bitmap;
        }

        public override System.String ToString()
        {
            return "BlurTransformation(radius=" + radius + ", sampling=" + sampling + ")";
        }

        public override bool Equals(Java.Lang.Object o)
        {
            return o is BlurTransformation &&
                   ((BlurTransformation) o).radius == radius &&
                   ((BlurTransformation) o).sampling == sampling;
        }

        public override bool Equals(object o)
        {
            return o is BlurTransformation &&
                   ((BlurTransformation)o).radius == radius &&
                   ((BlurTransformation)o).sampling == sampling;
        }

        public override int GetHashCode()
        {
            // With radius 25 and sampling 1 this adds 25010 to the hash of ID.
            return ID.GetHashCode() + radius * 1000 + sampling * 10;
        }

        public void UpdateDiskCacheKey(MessageDigest messageDigest)
        {
            // Radius and then sampling are appended to ID as decimal text, with a comma between
            // them, so the key changes whenever either changes.
            messageDigest.Update(System.Text.Encoding.UTF8.GetBytes(ID + radius + "," + sampling));
        }
    }
}

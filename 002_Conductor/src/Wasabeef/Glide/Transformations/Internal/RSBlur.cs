/*
 * Blurs a bitmap in place with RenderScript's built-in Gaussian blur intrinsic and returns that
 * same bitmap. The bitmap is copied into an input allocation, blurred into an output allocation of
 * the same type and copied back. The finally block releases the context and each object that was
 * created even when a step throws, and the exception still reaches the caller.
 */
using Android.Annotation;
using Android.Content;
using Android.Graphics;
using Android.Renderscripts;

namespace Wasabeef.Glide.Transformations.Internal
{
    public class RSBlur
    {
        /// <summary>
        /// The radius goes straight to SetRadius; values the intrinsic rejects surface as
        /// exceptions, which BlurTransformation catches as RuntimeException.
        /// </summary>
        [TargetApi(Value = 18)]
        public static Bitmap Blur(Context context, Bitmap bitmap, int radius)
        {
            RenderScript rs = null;
            Allocation input = null;
            Allocation output = null;
            ScriptIntrinsicBlur blur = null;

            try
            {
                rs = RenderScript.Create(context);
                rs.MessageHandler = new RenderScript.RSMessageHandler();
                input = Allocation.CreateFromBitmap(rs,
                                                    bitmap,
                                                    Allocation.MipmapControl.MipmapNone,
                                                    AllocationUsage.Script);
                output = Allocation.CreateTyped(rs, input.Type);
                // U8_4 means four unsigned bytes per pixel, matching ARGB_8888 bitmaps.
                blur = ScriptIntrinsicBlur.Create(rs, Element.U8_4(rs));
                blur.SetInput(input);
                blur.SetRadius(radius);
                blur.ForEach(output);
                output.CopyTo(bitmap);
            }
            finally
            {
                if (rs != null)
                {
                    // From API level 23 all RenderScript contexts of the process are released
                    // instead of only this one.
                    if ((int)Android.OS.Build.VERSION.SdkInt >= 23)
                    {
                        RenderScript.ReleaseAllContexts();
                    }
                    else
                    {
                        rs.Destroy();
                    }
                }
                if (input != null)
                {
                    input.Destroy();
                }
                if (output != null)
                {
                    output.Destroy();
                }
                if (blur != null)
                {
                    blur.Destroy();
                }
            }

            return bitmap;
        }
    }
}

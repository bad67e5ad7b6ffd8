/*
 * Decodes a whole encoded image byte array into an ARGB_8888 bitmap with dithering on, letting
 * BitmapFactory subsample it by the given InSampleSize factor.
 */
using Android.Graphics;

namespace Conductor.Util
{
    public static class BitmapHelper
    {
        public static Bitmap ReadImageWithSampling(this byte[] array, int inSampleSize)
        {
            var options = new BitmapFactory.Options
            {
                InDither = true,
                InSampleSize = inSampleSize,
                InPreferredConfig = Bitmap.Config.Argb8888
            };

            return BitmapFactory.DecodeByteArray(array, 0, array.Length, options);
        }
    }
}

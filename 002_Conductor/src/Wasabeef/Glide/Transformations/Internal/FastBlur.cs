/*
 * Blurs a bitmap with a stack blur, a moving average whose weights rise linearly toward the center
 * and fall again. It is applied along each row and then down each column. Each pass keeps running
 * sums of the window, so moving one pixel costs a few additions instead of re-summing all
 * 2·radius+1 samples. A ring buffer named stack holds the samples currently in the window. Indexes
 * past an edge are clamped to the first or last pixel, and only red, green and blue are blurred
 * while alpha is kept from the input.
 */
namespace Wasabeef.Glide.Transformations.Internal
{
    using Android.Graphics;
    using Java.Lang;
    using Math = Java.Lang.Math;

    internal class FastBlur
    {
        /// <summary>
        /// With canReuseInBitmap true the input is overwritten and returned; otherwise a mutable
        /// copy is made first. A radius below 1 returns null.
        /// </summary>
        public static Bitmap Blur(Bitmap sentBitmap, int radius, bool canReuseInBitmap)
        {
            Bitmap bitmap;
            if (canReuseInBitmap)
            {
                bitmap = sentBitmap;
            }
            else
            {
                bitmap = sentBitmap.Copy(sentBitmap.GetConfig(), true);
            }

            if (radius < 1)
            {
                return null;
            }

            int w = bitmap.Width;
            int h = bitmap.Height;

            var pix = new int[w * h];
            bitmap.GetPixels(pix, 0, w, 0, 0, w, h);

            // wm and hm are the last column and row indexes, used for clamping.
            int wm = w - 1;
            int hm = h - 1;
            int wh = w * h;
            // div is the window length; radius 2 gives 5 samples.
            int div = radius + radius + 1;

            var r = new int[wh];
            var g = new int[wh];
            var b = new int[wh];
            int rSum;
            int gSum;
            int bSum;
            int x, y, i, p, yp, yi, yw;
            var vMin = new int[Math.Max(w, h)];

            // The weights 1, 2, …, r+1, …, 2, 1 sum to (r+1)², computed here as ((div+1)/2)². For
            // radius 2: div 5, (5+1)>>1 = 3, divSum 9 = 1+2+3+2+1.
            int divSum = (div + 1) >> 1;
            divSum *= divSum;
            // Lookup table with dv[sum] = sum / divSum; the largest weighted sum, 255·divSum,
            // stays below the table size 256·divSum.
            var dv = new int[256 * divSum];
            for (i = 0; i < 256 * divSum; i++)
            {
                dv[i] = (i / divSum);
            }

            yw = yi = 0;

            // Ring buffer of div RGB samples; stackpointer marks the center sample.
            var stack = new int[div][];
            for (i = 0; i < div; i++)
            {
                stack[i] = new int[3];
            }

            int stackpointer;
            int stackstart;
            int rbs;
            int r1 = radius + 1;

            var rInSum = 0;
            var gInSum = 0;
            var bInSum = 0;
            var rOutSum = 0;
            var gOutSum = 0;
            var bOutSum = 0;

            for (y = 0; y < h; y++)
            {
                // Sums restart on each row. rSum is the weighted window sum, rInSum holds samples
                // right of center, and rOutSum holds the center and those left of it.
                rSum = gSum = bSum = gInSum = bInSum = bOutSum = rInSum = gOutSum = rOutSum = 0;

                for (i = -radius; i <= radius; i++)
                {
                    // Window positions left of column 0 reuse pixel 0 and those past the end reuse
                    // the last pixel, so at row start the first pixel fills radius+1 slots.
                    p = pix[yi + Math.Min(wm, Math.Max(i, 0))];

                    int[] sir = stack[i + radius];

                    sir[0] = (p & 0xff0000) >> 16;
                    sir[1] = (p & 0x00ff00) >> 8;
                    sir[2] = (p & 0x0000ff) >> 0;

                    // Weight falls with distance from center: for radius 2, offsets −2 to 2 get 1,
                    // 2, 3, 2, 1.
                    rbs = r1 - Math.Abs(i);
                    rSum += sir[0] * rbs;
                    gSum += sir[1] * rbs;
                    bSum += sir[2] * rbs;

                    if (i > 0)
                    {
                        rInSum += sir[0];
                        gInSum += sir[1];
                        bInSum += sir[2];
                    }
                    else
                    {
                        rOutSum += sir[0];
                        gOutSum += sir[1];
                        bOutSum += sir[2];
                    }
                }

                stackpointer = radius;

                for (x = 0; x < w; x++)
                {
                    // Writes the average for column x, then slides the window one step right.
                    r[yi] = dv[rSum];
                    g[yi] = dv[gSum];
                    b[yi] = dv[bSum];

                    // Subtracting the out sum lowers every weight at or left of center by one,
                    // which drops the leftmost sample to weight zero.
                    rSum -= rOutSum;
                    gSum -= gOutSum;
                    bSum -= bOutSum;

                    stackstart = stackpointer - radius + div;

                    // The slot of the sample leaving the window, radius behind the center, is
                    // reused for the sample entering on the right.
                    var sir = stack[stackstart % div];

                    rOutSum -= sir[0];
                    gOutSum -= sir[1];
                    bOutSum -= sir[2];

                    if (y == 0)
                    {
                        // Caches the clamped column of the entering sample on the first row; it
                        // depends only on x, so later rows reuse it.
                        vMin[x] = Math.Min(x + radius + 1, wm);
                    }

                    p = pix[yw + vMin[x]];

                    sir[0] = (p & 0xff0000) >> 16;
                    sir[1] = (p & 0x00ff00) >> 8;
                    sir[2] = (p & 0x0000ff) >> 0;

                    rInSum += sir[0];
                    gInSum += sir[1];
                    bInSum += sir[2];

                    // Adding the in sum, which now includes the new sample, raises every
                    // right-side weight by one and gives the new sample weight 1.
                    rSum += rInSum;
                    gSum += gInSum;
                    bSum += bInSum;

                    // The center advances, and the new center sample moves from the in side to the
                    // out side.
                    stackpointer = (stackpointer + 1) % div;
                    sir = stack[(stackpointer) % div];

                    rOutSum += sir[0];
                    gOutSum += sir[1];
                    bOutSum += sir[2];

                    rInSum -= sir[0];
                    gInSum -= sir[1];
                    bInSum -= sir[2];

                    yi++;
                }

                yw += w;
            }

            // Second pass: the same sliding window down each column, reading the row-blurred r, g
            // and b arrays.
            for (x = 0; x < w; x++)
            {
                rSum = gSum = bSum = gInSum = bInSum = rInSum = gOutSum = bOutSum = rOutSum = 0;

                // yp starts radius rows above the top; Math.Max clamps those positions to row 0.
                yp = -radius * w;

                for (i = -radius; i <= radius; i++)
                {
                    yi = Math.Max(0, yp) + x;

                    var sir = stack[i + radius];

                    sir[0] = r[yi];
                    sir[1] = g[yi];
                    sir[2] = b[yi];

                    rbs = r1 - Math.Abs(i);

                    rSum += r[yi] * rbs;
                    gSum += g[yi] * rbs;
                    bSum += b[yi] * rbs;

                    if (i > 0)
                    {
                        rInSum += sir[0];
                        gInSum += sir[1];
                        bInSum += sir[2];
                    }
                    else
                    {
                        rOutSum += sir[0];
                        gOutSum += sir[1];
                        bOutSum += sir[2];
                    }

                    // yp stops advancing at the last row, so a window taller than the image
                    // repeats the bottom row.
                    if (i < hm)
                    {
                        yp += w;
                    }
                }

                yi = x;
                stackpointer = radius;

                for (y = 0; y < h; y++)
                {
                    // Preserve alpha channel: ( 0xff000000 & pix[yi] )
                    pix[yi] = (unchecked((int)0xff000000) & pix[yi]) | (dv[rSum] << 16) | (dv[gSum] << 8) | dv[bSum];

                    rSum -= rOutSum;
                    gSum -= gOutSum;
                    bSum -= bOutSum;

                    stackstart = stackpointer - radius + div;
                    var sir = stack[stackstart % div];

                    rOutSum -= sir[0];
                    gOutSum -= sir[1];
                    bOutSum -= sir[2];

                    if (x == 0)
                    {
                        // Caches the row offset (row times width) of the entering sample, clamped
                        // to the last row, on the first column.
                        vMin[y] = Math.Min(y + r1, hm) * w;
                    }

                    p = x + vMin[y];

                    sir[0] = r[p];
                    sir[1] = g[p];
                    sir[2] = b[p];

                    rInSum += sir[0];
                    gInSum += sir[1];
                    bInSum += sir[2];

                    rSum += rInSum;
                    gSum += gInSum;
                    bSum += bInSum;

                    stackpointer = (stackpointer + 1) % div;
                    sir = stack[stackpointer];

                    rOutSum += sir[0];
                    gOutSum += sir[1];
                    bOutSum += sir[2];

                    rInSum -= sir[0];
                    gInSum -= sir[1];
                    bInSum -= sir[2];

                    yi += w;
                }
            }

            // Writes all blurred pixels back into the same bitmap, which is then returned.
            bitmap.SetPixels(pix, 0, w, 0, 0, w, h);

            return bitmap;
        }
    }
}

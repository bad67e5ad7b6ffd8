using Android.Content;

namespace Conductor.UI
{
    public static class AlbumUtil
    {
        /// <summary>Columns of an album grid: one per 120 dp of screen width, at least two.</summary>
        public static int GetSpanCount(Context context)
        {
            var metrics = context.Resources.DisplayMetrics;
            var widthDp = metrics.WidthPixels / metrics.Density;
            return System.Math.Max(2, (int)(widthDp / 120));
        }
    }
}

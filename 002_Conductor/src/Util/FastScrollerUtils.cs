/*
 * Sets a view's background drawable, replacing whatever background the view had before.
 */
using Android.Graphics.Drawables;
using Android.Views;

namespace Conductor.Util
{
    public static class FastScrollerUtils
    {
        public static void setBackground(View view, Drawable drawable)
        {
            view.Background = drawable;
        }
    }
}

/*
 * Reads app color resources through the application context into static Color fields once, when
 * the class is first used. The second helper also replaces the alpha byte, so
 * QueueHighlightedColor is its resource color at alpha 128 out of 255, about half opaque.
 */
using Android.Graphics;
using Android.App;
using AndroidX.Core.Content;

namespace Conductor
{
    internal static class Colors
    {
        private static Color GetColor(int colorResId)
        {
            var color = ContextCompat.GetColor(Application.Context, colorResId);
            return new Color(color);
        }

        private static Color GetColor(int colorResId, byte alpha)
        {
            var color = ContextCompat.GetColor(Application.Context, colorResId);
            return new Color(color) { A = alpha };
        }
        
        public static readonly Color AccentColor = GetColor(Resource.Color.AccentColor);
        public static readonly Color BackgroundColor = GetColor(Resource.Color.BackgroundColor);
        public static readonly Color PrimaryTextColor = GetColor(Resource.Color.PrimaryTextColor);
        public static readonly Color SecondaryTextColor = GetColor(Resource.Color.SecondaryTextColor);
        public static readonly Color QueueHighlightedColor = GetColor(Resource.Color.QueueHighlightedColor, 128);
    }
}

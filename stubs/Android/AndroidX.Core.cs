// Stand-in for AndroidX Core (AndroidX.Core.Content, .Content.PM, .Text, .Widget).
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;

namespace AndroidX.Core.Content
{
    /// <summary>
    /// Imitates AndroidX Core helpers: GetColor and GetDrawable do not use the context, and
    /// PrecomputedTextCompat holds the text without measuring it.
    /// </summary>
    public static class ContextCompat
    {
        /// <summary>The colour resource as ARGB.</summary>
        public static int GetColor(Context context, int id)
        {
            return Android.Content.Res.AppResources.Color(id);
        }

        public static Drawable GetDrawable(Context context, int id)
        {
            return new ResourceDrawable(id);
        }
    }
}

namespace AndroidX.Core.Content.PM
{
    public static class PackageInfoCompat
    {
        public static long GetLongVersionCode(Android.Content.PM.PackageInfo info)
        {
            return info.VersionCode;
        }
    }
}

namespace AndroidX.Core.Text
{
    /// <summary>Text measured ahead with the text view's metrics.</summary>
    public class PrecomputedTextCompat : Java.Lang.Object, Java.Lang.ICharSequence
    {
        private readonly string _text;

        private PrecomputedTextCompat(string text, Params textParams)
        {
            _text = text;
            TextParams = textParams;
        }

        public Params TextParams { get; }

        public static PrecomputedTextCompat Create(string text, Params textParams)
        {
            return new PrecomputedTextCompat(text, textParams);
        }

        public override string ToString()
        {
            return _text;
        }

        public sealed class Params : Java.Lang.Object
        {
            internal Params(TextView textView)
            {
                TextView = textView;
            }

            internal TextView TextView { get; }
        }
    }
}

namespace AndroidX.Core.Widget
{
    public static class TextViewCompat
    {
        public static AndroidX.Core.Text.PrecomputedTextCompat.Params GetTextMetricsParams(TextView textView)
        {
            return new AndroidX.Core.Text.PrecomputedTextCompat.Params(textView);
        }

        /// <summary>Sets the text; the params it was measured with must be the view's.</summary>
        public static void SetPrecomputedText(TextView textView, AndroidX.Core.Text.PrecomputedTextCompat precomputed)
        {
            // Only the very same view passes this check here, whereas AndroidX compares the
            // params' text metrics and so accepts text measured for another view with the same
            // style.
            if (precomputed.TextParams.TextView != textView)
            {
                throw new System.ArgumentException("Given text can not be applied to TextView.");
            }
            textView.TextFormatted = precomputed;
        }
    }
}

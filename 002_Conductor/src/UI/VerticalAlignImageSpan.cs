/*
 * Places an inline image so that its middle sits on the middle of the text rather than on the
 * baseline, both when measuring and when drawing.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text.Style;
using Java.Lang;

namespace Conductor.UI
{
    /// <summary>An image span centred on the text line instead of sitting on its baseline.</summary>
    public class VerticalAlignImageSpan : ImageSpan
    {
        public VerticalAlignImageSpan(Drawable drawable) : base(drawable)
        {
        }

        /// <summary>Widens the line to the image's height, centred on the text.</summary>
        public override int GetSize(Paint paint, ICharSequence text, int start, int end, Paint.FontMetricsInt fm)
        {
            var bounds = Drawable.Bounds;
            if (fm != null)
            {
                var font = paint.GetFontMetricsInt();
                // With ascent -40 and descent 10, centerY is -15, and a 60-pixel image then sets
                // ascent -45 and descent 15.
                var centerY = font.Ascent + (font.Descent - font.Ascent) / 2;
                var half = bounds.Height() / 2;
                fm.Ascent = centerY - half;
                fm.Top = fm.Ascent;
                fm.Descent = centerY + half;
                fm.Bottom = fm.Descent;
            }
            return bounds.Right;
        }

        public override void Draw(Canvas canvas, ICharSequence text, int start, int end, float x, int top, int y, int bottom, Paint paint)
        {
            var font = paint.GetFontMetricsInt();
            // The same centre in line coordinates: with baseline y at 100, descent 10 and ascent
            // -40, centerY is 85, and the top of a 60-pixel image is drawn at 55.
            var centerY = y + font.Descent - (font.Descent - font.Ascent) / 2;

            // Save and Restore keep the translation from affecting later drawing on the canvas.
            canvas.Save();
            canvas.Translate(x, centerY - Drawable.Bounds.Height() / 2);
            Drawable.Draw(canvas);
            canvas.Restore();
        }
    }
}

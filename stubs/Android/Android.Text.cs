// Stand-in for Android: Android.Text, Android.Text.Method and Android.Text.Style.
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;

namespace Android.Text
{
    public interface ISpannable : Java.Lang.ICharSequence
    {
        Java.Lang.Object[] GetSpans(int start, int end, Java.Lang.Class type);
    }

    public enum SpanTypes
    {
        InclusiveExclusive = 17
    }

    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        ClassNumber = 2
    }

    public enum FromHtmlOptions
    {
        ModeLegacy = 0
    }

    /// <summary>Text with spans (objects marking a range of it).</summary>
    public class SpannableString : Java.Lang.Object, ISpannable
    {
        private readonly string _text;
        private readonly List<(Java.Lang.Object What, int Start, int End)> _spans = new List<(Java.Lang.Object, int, int)>();

        public SpannableString(string text)
        {
            _text = text;
        }

        public int Length()
        {
            return _text.Length;
        }

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            _spans.Add((what, start, end));
        }

        public Java.Lang.Object[] GetSpans(int start, int end, Java.Lang.Class type)
        {
            return _spans.FindAll(s => s.Start <= end && s.End >= start && type.Type.IsInstanceOfType(s.What))
                .ConvertAll(s => s.What).ToArray();
        }

        public int GetSpanStart(Java.Lang.Object what)
        {
            return _spans.Find(s => s.What == what).Start;
        }

        public int GetSpanEnd(Java.Lang.Object what)
        {
            return _spans.Find(s => s.What == what).End;
        }

        internal bool HasSpans => _spans.Count > 0;

        public override string ToString()
        {
            return _text;
        }
    }

    public static class Html
    {
        /// <summary>The text without its tags; links become URLSpans over their text.</summary>
        public static ISpannable FromHtml(string source, FromHtmlOptions flags)
        {
            var text = new System.Text.StringBuilder();
            var links = new List<(string Url, int Start, int End)>();
            var linkStart = -1;
            string url = null;
            var i = 0;
            while (i < source.Length)
            {
                if (source[i] != '<')
                {
                    text.Append(source[i++]);
                    continue;
                }
                var close = source.IndexOf('>', i);
                if (close < 0)
                {
                    text.Append(source, i, source.Length - i);
                    break;
                }
                var tag = source.Substring(i + 1, close - i - 1).Trim();
                var href = System.Text.RegularExpressions.Regex.Match(tag, "^a\\s.*href\\s*=\\s*[\"']([^\"']*)[\"']", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (href.Success)
                {
                    url = href.Groups[1].Value;
                    linkStart = text.Length;
                }
                else if (tag.Equals("/a", StringComparison.OrdinalIgnoreCase) && url != null)
                {
                    links.Add((url, linkStart, text.Length));
                    url = null;
                }
                else if (tag.StartsWith("br", StringComparison.OrdinalIgnoreCase))
                {
                    text.Append('\n');
                }
                i = close + 1;
            }
            var result = new SpannableString(System.Net.WebUtility.HtmlDecode(text.ToString()));
            foreach (var (href, start, end) in links)
            {
                result.SetSpan(new Style.URLSpan(href), start, end, SpanTypes.InclusiveExclusive);
            }
            return result;
        }
    }

    public static class TextUtils
    {
        public enum TruncateAt
        {
            End = 3
        }
    }

    /// <summary>A text laid out on one line, a character to a unit of width.</summary>
    public class Layout : Java.Lang.Object
    {
        private readonly int _length;

        internal Layout(int length)
        {
            _length = length;
        }

        public int GetLineForVertical(int vertical)
        {
            return 0;
        }

        public int GetOffsetForHorizontal(int line, float horiz)
        {
            return Math.Clamp((int)horiz, 0, _length);
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
    public interface IInputFilter : Android.Runtime.IJavaObject
    {
    }

    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max)
        {
            Max = max;
        }

        public int Max { get; }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod : Android.Runtime.IJavaObject
    {
    }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public virtual bool OnTouchEvent(TextView widget, ISpannable buffer, MotionEvent e)
        {
            return false;
        }
    }
}

namespace Android.Text.Style
{
    public class ForegroundColorSpan : Java.Lang.Object
    {
        public ForegroundColorSpan(Android.Graphics.Color color)
        {
            ForegroundColor = color;
        }

        public Android.Graphics.Color ForegroundColor { get; }
    }

    public class URLSpan : Java.Lang.Object
    {
        public URLSpan(string url)
        {
            URL = url;
        }

        public string URL { get; }
    }

    public class ImageSpan : Java.Lang.Object
    {
        public ImageSpan(Android.Graphics.Drawables.Drawable drawable)
        {
            Drawable = drawable;
        }

        public virtual Android.Graphics.Drawables.Drawable Drawable { get; }

        /// <summary>The span's width; it may widen the line's font metrics to fit the image.</summary>
        public virtual int GetSize(Android.Graphics.Paint paint, Java.Lang.ICharSequence text, int start, int end, Android.Graphics.Paint.FontMetricsInt fm)
        {
            return Drawable.Bounds.Right;
        }

        public virtual void Draw(Android.Graphics.Canvas canvas, Java.Lang.ICharSequence text, int start, int end, float x, int top, int y, int bottom, Android.Graphics.Paint paint)
        {
            Drawable.Draw(canvas);
        }
    }
}

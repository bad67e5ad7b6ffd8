using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Conductor.Components.RangeBar
{
    /// <summary>A thumb of the range bar: a circle on the bar with its value in a pin above it while pressed.</summary>
    class PinView : View
    {
        private readonly Paint _thumbPaint = new Paint { AntiAlias = true };
        private readonly Paint _textPaint = new Paint { AntiAlias = true };
        private readonly float _targetRadius;
        private float _x;
        private float _y;
        private float _radius;
        private float _padding;

        public PinView(Context context, float y, float targetRadiusDP, Color thumbColor, Color textColor) : base(context)
        {
            var density = context.Resources.DisplayMetrics.Density;
            _y = y;
            _targetRadius = targetRadiusDP * density;
            _thumbPaint.Color = thumbColor;
            _textPaint.Color = textColor;
            _textPaint.TextSize = 14 * density;
        }

        public string Value { get; set; }

        public bool IsPressed { get; private set; }

        /// <summary>The centre of the thumb (View.GetX is the view's own left edge).</summary>
        public new float GetX()
        {
            return _x;
        }

        public void setX(float x)
        {
            _x = x;
        }

        /// <summary>The thumb's radius and the pin's distance above the bar, while pressing or releasing animates them.</summary>
        public void setSize(float size, float padding)
        {
            _radius = size;
            _padding = padding;
        }

        public void press()
        {
            IsPressed = true;
        }

        public void release()
        {
            IsPressed = false;
        }

        /// <summary>Whether the point (a tick, or a touch) is within the thumb's reach.</summary>
        public bool isInTargetZone(float x, float y)
        {
            return System.Math.Abs(x - _x) <= _targetRadius && System.Math.Abs(y - _y + _padding) <= _targetRadius;
        }

        public void draw(Canvas canvas)
        {
            canvas.DrawCircle(_x, _y, _targetRadius / 2, _thumbPaint);
            if (_radius > 0 && Value != null)
            {
                canvas.DrawCircle(_x, _y - _padding, _radius, _thumbPaint);
                canvas.DrawText(Value, _x, _y - _padding, _textPaint);
            }
        }
    }
}

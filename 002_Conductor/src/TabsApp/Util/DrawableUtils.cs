/*
 * Builds ripple backgrounds from two ARGB color ints. The ripple drawable uses a state list as its
 * ripple color and a flat drawable of the normal color as content, with no mask.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace TabsApp.Util
{
    public static class DrawableUtils
    {
        public static RippleDrawable GetPressedColorRippleDrawable(int normalColor, int pressedColor)
        {
            return new RippleDrawable(
                GetPressedColorSelector(normalColor, pressedColor),
                GetColorDrawableFromColor(normalColor),
                null);
        }

        public static Android.Content.Res.ColorStateList GetPressedColorSelector(int normalColor, int pressedColor)
        {
            // ColorStateList takes the first state set a view matches. Pressed, focused or
            // activated each give pressedColor, and the empty set at the end matches any other
            // state and gives normalColor.
            return new Android.Content.Res.ColorStateList(
                new[]
                {
                    new[] {Android.Resource.Attribute.StatePressed},
                    new[] {Android.Resource.Attribute.StateFocused},
                    new[] {Android.Resource.Attribute.StateActivated},
                    new int[]{}
                },
                new[]
                {
                    pressedColor,
                    pressedColor,
                    pressedColor,
                    normalColor
                }
            );
        }

        public static ColorDrawable GetColorDrawableFromColor(int color)
        {
            return new ColorDrawable(new Color(color));
        }
    }
}

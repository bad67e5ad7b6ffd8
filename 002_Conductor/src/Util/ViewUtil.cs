/*
 * Small view helpers: firing a view's click from code, and showing or hiding the soft keyboard
 * through the input method service.
 */
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;

namespace Conductor.Util
{
    public static class ViewUtil
    {
        /// <summary>Taps the view from code, so its handlers run the same path a user tap takes.</summary>
        public static void TouchView(this View view)
        {
            view.PerformClick();
        }

        public static void ShowKeyboard(Context context, View view)
        {
            // Focus comes first, so the keyboard that opens sends its input to this view.
            view.RequestFocus();
            var manager = (InputMethodManager)context.GetSystemService(Context.InputMethodService);
            manager.ShowSoftInput(view, ShowFlags.Implicit);
        }

        public static void HideKeyboard(Context context, View view)
        {
            var manager = (InputMethodManager)context.GetSystemService(Context.InputMethodService);
            // Any view attached to the window works here, since only its window token is used.
            manager.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
        }
    }
}

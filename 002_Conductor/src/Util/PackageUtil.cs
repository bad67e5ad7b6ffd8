/*
 * Works with other apps through the package manager and activity starts on the given context. It
 * can ask whether a package is present, launch it, or open its store page in whatever app views
 * web links.
 */
using Android.Content;
using Android.Content.PM;

namespace Conductor.Util
{
    /// <summary>Other apps on the phone: whether one is installed, opening it, its store page.</summary>
    public static class PackageUtil
    {
        public static bool IsInstalled(Context context, string packageName)
        {
            try
            {
                // Flags 0 asks for no extra details; the call serves only to throw when the
                // package is absent.
                context.PackageManager.GetPackageInfo(packageName, 0);
                return true;
            }
            catch (PackageManager.NameNotFoundException)
            {
                return false;
            }
        }

        public static void OpenApp(Context context, string packageName)
        {
            var intent = context.PackageManager.GetLaunchIntentForPackage(packageName);
            // The intent is the package's own launch entry, started from the given context.
            context.StartActivity(intent);
        }

        public static void OpenPlayStore(Context context, string packageName)
        {
            var uri = Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + packageName);
            context.StartActivity(new Intent(Intent.ActionView, uri));
        }
    }
}

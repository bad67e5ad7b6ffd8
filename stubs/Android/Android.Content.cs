// Stand-in for Android: Android.Content, Android.Content.PM and Android.Content.Res.
using System;
using System.Collections.Generic;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string WifiService = "wifi";
        public const string NotificationService = "notification";
        public const string InputMethodService = "input_method";

        private static readonly Android.Views.InputMethods.InputMethodManager _inputMethod = new Android.Views.InputMethods.InputMethodManager();

        private static readonly Android.Net.Wifi.WifiManager _wifi = new Android.Net.Wifi.WifiManager();

        /// <summary>
        /// Returns this same object, unlike Android, where the application context is one app-wide
        /// object distinct from any activity.
        /// </summary>
        public virtual Context ApplicationContext => this;
        public virtual Resources Resources { get; } = new Resources();
        public virtual Resources.Theme Theme { get; } = new Resources.Theme();
        public virtual PackageManager PackageManager { get; } = new PackageManager();
        public virtual string PackageName => "com.example.conductor";
        public virtual Java.IO.File FilesDir => new Java.IO.File(Android.App.Host.Settings.FilesDir);

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        public string GetString(int resId, params Java.Lang.Object[] formatArgs)
        {
            return Resources.GetString(resId, formatArgs);
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case WifiService:
                    return _wifi;
                case ConnectivityService:
                    return new Android.Net.ConnectivityManager(_wifi);
                case NotificationService:
                    return new Android.App.NotificationManager();
                case InputMethodService:
                    return _inputMethod;
                default:
                    // Any service name not listed gives null here, while Android serves many more
                    // names.
                    return null;
            }
        }

        public virtual void StartActivity(Intent intent)
        {
            Android.App.Host.StartActivity(this, intent);
        }

        /// <summary>Makes the service the Intent names, once (OnCreate), and passes it the Intent (OnStartCommand).</summary>
        public virtual ComponentName StartService(Intent service)
        {
            Android.App.Service.Start(service);
            // An empty ComponentName is returned, unlike Android, which names the service that was
            // started.
            return new ComponentName();
        }
    }

    public class ContextWrapper : Context
    {
    }

    public sealed class ComponentName : Java.Lang.Object
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public const string ActionView = "android.intent.action.VIEW";

        /// <summary>
        /// The package context is ignored here; Android takes the component's package from it.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            ActivityType = type;
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>The activity class the intent starts.</summary>
        public Type ActivityType { get; }
        public string Action { get; }
        public Android.Net.Uri Data { get; }
        public ActivityFlags Flags { get; private set; }
        public string Package { get; private set; }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutStringArrayListExtra(string name, IList<string> value)
        {
            _extras[name] = value;
            return this;
        }

        public IList<string> GetStringArrayListExtra(string name)
        {
            return _extras.TryGetValue(name, out var value) ? value as IList<string> : null;
        }

        public string GetStringExtra(string name)
        {
            return _extras.TryGetValue(name, out var value) ? value as string : null;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return _extras.TryGetValue(name, out var value) && value is int i ? i : defaultValue;
        }
    }

    public interface IDialogInterface : Android.Runtime.IJavaObject
    {
    }

    public enum DialogButtonType
    {
        Negative = -2,
        Neutral = -3,
        Positive = -1
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        bool GetBoolean(string key, bool defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);

        bool Commit();
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; } = Android.App.Host.Settings.Version;
        public int VersionCode { get; set; } = Android.App.Host.Settings.VersionCode;
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>The packages on the phone (a host setting); the app's own is one of them.</summary>
        public static ISet<string> InstalledPackages { get; } = new HashSet<string> { "com.example.conductor" };

        /// <summary>
        /// The flags are ignored, and the info always carries the app's own version whichever
        /// installed package is asked for.
        /// </summary>
        public virtual PackageInfo GetPackageInfo(string packageName, int flags)
        {
            if (!InstalledPackages.Contains(packageName))
            {
                throw new NameNotFoundException(packageName);
            }
            return new PackageInfo();
        }

        public virtual Intent GetLaunchIntentForPackage(string packageName)
        {
            // The Intent carries only the package, without the launch action and activity that
            // Android fills in.
            return InstalledPackages.Contains(packageName) ? new Intent().SetPackage(packageName) : null;
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}

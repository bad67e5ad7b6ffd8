// Stand-in for Android: Android.App.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    public sealed class ActivityManager : Java.Lang.Object
    {
    }

    [Flags]
    public enum PopBackStackFlags
    {
        None = 0,
        Inclusive = 1
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class Application : ContextWrapper
    {
        /// <summary>The application's context; the host sets it when it starts the app.</summary>
        public static Context Context { get; set; }
    }

    public class Activity : ContextThemeWrapper
    {
        private View _contentView;

        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; internal set; }
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        public Window Window { get; } = new Window();
        public IWindowManager WindowManager { get; } = new WindowManagerImpl();

        /// <summary>The result SetResult gave: code and data.</summary>
        public Result ResultCode { get; private set; }
        public Intent ResultData { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void Finish()
        {
            IsFinishing = true;
        }

        public virtual void SetContentView(int layoutResId)
        {
            _contentView = LayoutInflater.Inflate(layoutResId, null);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return _contentView?.FindViewById<T>(id);
        }

        public void RunOnUiThread(Action action)
        {
            action();
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public void OverridePendingTransition(int enterAnim, int exitAnim)
        {
        }

        private sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
        {
            public Display DefaultDisplay { get; } = new Display();
        }
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public virtual void OnTaskRemoved(Intent rootIntent)
        {
        }

        public void StopSelf()
        {
        }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private View _contentView;

        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public Window Window { get; } = new Window();
        public bool IsShowing { get; private set; }
        public bool Cancelable { get; private set; } = true;

        public event EventHandler CancelEvent;
        public event EventHandler DismissEvent;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual void OnAttachedToWindow()
        {
        }

        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            return false;
        }

        public void SetContentView(int layoutResId)
        {
            _contentView = new LayoutInflater(Context).Inflate(layoutResId, null);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return _contentView?.FindViewById<T>(id);
        }

        public void SetCancelable(bool flag)
        {
            Cancelable = flag;
        }

        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        public virtual void Show()
        {
            IsShowing = true;
        }

        public virtual void Dismiss()
        {
            if (IsShowing)
            {
                IsShowing = false;
                DismissEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public virtual void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }
    }

    public class AlertDialog : Dialog
    {
        protected AlertDialog(Context context) : base(context)
        {
        }

        public void SetMessage(string message)
        {
            Message = message;
        }

        internal string Message { get; private set; }
    }

    public enum ProgressDialogStyle
    {
        Spinner = 0,
        Horizontal = 1
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context, int theme) : base(context)
        {
        }

        public void SetProgressStyle(ProgressDialogStyle style)
        {
        }
    }
}

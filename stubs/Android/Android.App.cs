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
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    public enum NotificationImportance
    {
        Low = 2,
        Default = 3
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; private set; }
        public string Title { get; private set; }
        public string Text { get; private set; }
        public int SmallIcon { get; private set; }
        public bool Ongoing { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                _notification.SmallIcon = icon;
                return this;
            }

            public Builder SetOngoing(bool ongoing)
            {
                _notification.Ongoing = ongoing;
                return this;
            }

            public Notification Build()
            {
                return _notification;
            }
        }
    }

    /// <summary>The notifications posted, by id; the host shows them.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        public static System.Collections.Generic.Dictionary<int, Notification> Posted { get; } = new System.Collections.Generic.Dictionary<int, Notification>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }

        public void Notify(int id, Notification notification)
        {
            lock (Posted)
            {
                Posted[id] = notification;
            }
        }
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

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            return false;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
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

        public void StartForeground(int id, Notification notification)
        {
            var manager = new NotificationManager();
            manager.Notify(id, notification);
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

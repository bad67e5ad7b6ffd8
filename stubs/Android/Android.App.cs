// Stand-in for Android: Android.App.
using System;
using System.Collections.Generic;
using System.Linq;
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
        /// <summary>
        /// Importance is dropped here, while Android keeps it on the channel and uses it to decide
        /// how the channel's notifications interrupt the user.
        /// </summary>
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

        /// <summary>
        /// Does nothing here; Android registers the channel, and notifications posted to a channel
        /// that doesn't exist are not shown.
        /// </summary>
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
        private Activity _caller;
        private AndroidX.Fragment.App.Fragment _callerFragment;
        private int _requestCode = -1;

        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; internal set; }
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        public Window Window { get; } = new Window();
        public IWindowManager WindowManager { get; } = new WindowManagerImpl();

        /// <summary>The result SetResult gave: code and data.</summary>
        public Result ResultCode { get; private set; }
        public Intent ResultData { get; private set; }

        /// <summary>The view SetContentView set, for the host to show.</summary>
        public View ContentView => _contentView;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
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

        /// <summary>Ends the activity (OnPause, OnStop, OnDestroy) and resumes the one below, which gets the result if it asked for one.</summary>
        public virtual void Finish()
        {
            if (IsFinishing)
            {
                return;
            }
            IsFinishing = true;
            Host.Post(() =>
            {
                var wasTop = Host.Current == this;
                Destroy();
                if (_callerFragment != null && _requestCode >= 0)
                {
                    _callerFragment.OnActivityResult(_requestCode, (int)ResultCode, ResultData);
                }
                else if (_caller != null && _requestCode >= 0 && !_caller.IsDestroyed)
                {
                    _caller.OnActivityResult(_requestCode, ResultCode, ResultData);
                }
                var below = Host.Current;
                if (wasTop && below != null)
                {
                    below.Resume();
                }
            });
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
            if (Host.IsUiThread)
            {
                action();
            }
            else
            {
                Host.Post(action);
            }
        }

        public override void StartActivity(Intent intent)
        {
            Host.StartActivity(this, intent);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Host.StartActivity(this, intent, requestCode);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        /// <summary>
        /// No transition plays here; Android animates the switch between activities with the two
        /// animation resources.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim)
        {
        }

        private SimpleMenu _optionsMenu;
        private List<AndroidX.Fragment.App.Fragment> _menuFragments = new List<AndroidX.Fragment.App.Fragment>();

        /// <summary>
        /// The options menu: the items the shown fragments with HasOptionsMenu put in it
        /// (OnCreateOptionsMenu), made again when those fragments change.
        /// </summary>
        public IMenu OptionsMenu
        {
            get
            {
                var fragments = MenuFragments((this as AndroidX.Fragment.App.FragmentActivity)?.SupportFragmentManager).ToList();
                if (_optionsMenu == null || !fragments.SequenceEqual(_menuFragments))
                {
                    _menuFragments = fragments;
                    _optionsMenu = new SimpleMenu(this);
                    foreach (var fragment in fragments)
                    {
                        fragment.OnCreateOptionsMenu(_optionsMenu, new MenuInflater());
                    }
                }
                return _optionsMenu;
            }
        }

        /// <summary>A tap on an options menu item: the activity's handler first, then the fragments'.</summary>
        public bool SelectOptionsItem(IMenuItem item)
        {
            return OnOptionsItemSelected(item) || _menuFragments.Any(f => f.OnOptionsItemSelected(item));
        }

        private static IEnumerable<AndroidX.Fragment.App.Fragment> MenuFragments(AndroidX.Fragment.App.FragmentManager manager)
        {
            foreach (var fragment in manager?.Fragments.Where(f => f.IsVisible) ?? Enumerable.Empty<AndroidX.Fragment.App.Fragment>())
            {
                if (fragment.HasOptionsMenu)
                {
                    yield return fragment;
                }
                foreach (var child in MenuFragments(fragment.ChildFragmentManager))
                {
                    yield return child;
                }
            }
        }

        /// <summary>Tells the fragments of the activity the step it reached.</summary>
        internal virtual void DispatchState(ActivityState state)
        {
        }

        /// <summary>
        /// Starts the activity the Intent names on top of the stack; with ClearTop, the ones above
        /// an activity of that type end first and it is made again, or, when its launch mode is
        /// SingleTask, it resumes itself. An Intent for no activity of the app goes to another
        /// app: the host records it.
        /// </summary>
        internal static void Launch(Activity from, Intent intent, int requestCode, AndroidX.Fragment.App.Fragment fragment)
        {
            if (intent.ActivityType == null)
            {
                Host.StartOutside(intent);
                return;
            }
            if ((intent.Flags & ActivityFlags.ClearTop) != 0)
            {
                var stack = Host.Activities;
                var index = stack.ToList().FindLastIndex(a => a.GetType() == intent.ActivityType);
                var singleTask = index >= 0 && intent.ActivityType.GetCustomAttributes(typeof(ActivityAttribute), false).OfType<ActivityAttribute>().Any(a => a.LaunchMode == LaunchMode.SingleTask);
                if (index >= 0)
                {
                    for (var i = stack.Count - 1; i >= index + (singleTask ? 1 : 0); i--)
                    {
                        stack[i].IsFinishing = true;
                        stack[i].Destroy();
                    }
                }
                if (singleTask)
                {
                    // The existing activity resumes without the new Intent; Android hands that
                    // Intent to the activity's OnNewIntent.
                    stack[index].Resume();
                    return;
                }
            }
            var top = Host.Current;
            if (top != null && !top.IsFinishing)
            {
                // The activity below is paused and stopped before the new one is created; Android
                // stops it only after the new activity has resumed.
                top.Pause();
            }
            var activity = (Activity)Activator.CreateInstance(intent.ActivityType);
            activity.Intent = intent;
            activity._caller = from;
            activity._requestCode = requestCode;
            activity._callerFragment = fragment;
            Host.Push(activity);
            activity.OnCreate(null);
            activity.DispatchState(ActivityState.Created);
            activity.OnStart();
            activity.DispatchState(ActivityState.Started);
            activity.OnResume();
            activity.DispatchState(ActivityState.Resumed);
        }

        internal void Resume()
        {
            OnStart();
            DispatchState(ActivityState.Started);
            OnResume();
            DispatchState(ActivityState.Resumed);
        }

        private void Pause()
        {
            OnPause();
            DispatchState(ActivityState.Paused);
            OnStop();
            DispatchState(ActivityState.Stopped);
        }

        private void Destroy()
        {
            if (IsDestroyed)
            {
                return;
            }
            if (Host.Current == this)
            {
                Pause();
            }
            OnDestroy();
            DispatchState(ActivityState.Destroyed);
            IsDestroyed = true;
            Host.Remove(this);
            foreach (var dialog in Host.Dialogs.OfType<Dialog>().Where(d => d.Context == this))
            {
                Host.DismissDialog(dialog);
            }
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
        private static readonly System.Collections.Generic.Dictionary<Type, Service> _running = new System.Collections.Generic.Dictionary<Type, Service>();
        private int _startId;
        private int? _foregroundId;

        internal static void Start(Intent intent)
        {
            Service service;
            bool created;
            lock (_running)
            {
                created = !_running.TryGetValue(intent.ActivityType, out service);
                if (created)
                {
                    service = (Service)Activator.CreateInstance(intent.ActivityType);
                    _running[intent.ActivityType] = service;
                }
            }
            if (created)
            {
                service.OnCreate();
            }
            service.OnStartCommand(intent, 0, ++service._startId);
        }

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

        /// <summary>The user removed the app's task from the recent apps: each running service is told.</summary>
        internal static void RemoveTask(Intent rootIntent)
        {
            System.Collections.Generic.List<Service> running;
            lock (_running)
            {
                running = new System.Collections.Generic.List<Service>(_running.Values);
            }
            foreach (var service in running)
            {
                service.OnTaskRemoved(rootIntent);
            }
        }

        public void StopSelf()
        {
            lock (_running)
            {
                if (!_running.Remove(GetType()))
                {
                    return;
                }
            }
            // A foreground service that stops takes its notification with it.
            if (_foregroundId is int id)
            {
                lock (NotificationManager.Posted)
                {
                    NotificationManager.Posted.Remove(id);
                }
            }
            OnDestroy();
        }

        public void StartForeground(int id, Notification notification)
        {
            _foregroundId = id;
            var manager = new NotificationManager();
            manager.Notify(id, notification);
        }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private View _contentView;
        private bool _created;

        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public Window Window { get; } = new Window();
        public bool IsShowing { get; private set; }
        /// <summary>The view SetContentView set, for the host to show.</summary>
        public View ContentView => _contentView;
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

        /// <summary>
        /// Ignored here; Android cancels the dialog on a touch outside its window when this is
        /// true.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        public virtual void Show()
        {
            if (!_created)
            {
                _created = true;
                OnCreate(null);
            }
            var attached = IsShowing;
            IsShowing = true;
            Host.ShowDialog(this);
            if (!attached)
            {
                OnAttachedToWindow();
            }
        }

        public virtual void Dismiss()
        {
            if (IsShowing)
            {
                IsShowing = false;
                Host.DismissDialog(this);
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

        public string Message { get; private set; }
    }

    public enum ProgressDialogStyle
    {
        Spinner = 0,
        Horizontal = 1
    }

    public class ProgressDialog : AlertDialog
    {
        /// <summary>
        /// The theme is ignored here; Android styles the dialog with it.
        /// </summary>
        public ProgressDialog(Context context, int theme) : base(context)
        {
        }

        /// <summary>
        /// The style is ignored here; Android shows a spinner or a horizontal bar depending on it.
        /// </summary>
        public void SetProgressStyle(ProgressDialogStyle style)
        {
        }
    }
}

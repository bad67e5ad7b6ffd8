// Stand-in for Android: what the phone itself does for the app, kept for the host (stubs/AndroidHost)
// to drive and to show: the UI thread and its queue, the activity stack, the shown dialogs and
// popup menus, notifications, Intents for other apps, and the phone's settings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;

namespace Android.App
{
    /// <summary>A step of an activity's lifecycle, passed on to its fragments.</summary>
    public enum ActivityState
    {
        Created,
        Started,
        Resumed,
        Paused,
        Stopped,
        Destroyed
    }

    /// <summary>What the app reads of the phone; plain defaults, the host may change them before the start.</summary>
    public sealed class HostSettings
    {
        public bool WifiOn { get; set; } = true;
        public string Ssid { get; set; } = "Home";
        public string IpAddress { get; set; } = "127.0.0.1";
        public bool Is64Bit { get; set; } = true;
        public string Version { get; set; } = "1.0";
        public int VersionCode { get; set; } = 1;
        /// <summary>The app's files folder (Context.FilesDir); the app keeps its data there.</summary>
        public string FilesDir { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "conductor-files");
    }

    public static class Host
    {
        private static readonly object _gate = new object();
        private static readonly Queue<Action> _queue = new Queue<Action>();
        private static readonly List<(DateTime Due, Action Action)> _delayed = new List<(DateTime, Action)>();
        private static readonly List<Activity> _activities = new List<Activity>();
        private static readonly List<object> _dialogs = new List<object>();
        private static Thread _thread;
        private static DateTime _lastWork = DateTime.UtcNow;
        private static bool _busy;

        public static HostSettings Settings { get; private set; } = new HostSettings();

        public static bool IsUiThread => Thread.CurrentThread == _thread;

        /// <summary>The activities started and not yet destroyed, the top one last.</summary>
        public static IReadOnlyList<Activity> Activities
        {
            get
            {
                lock (_gate)
                {
                    return _activities.ToList();
                }
            }
        }

        public static Activity Current => Activities.LastOrDefault();

        /// <summary>The shown dialogs, popup menus and dialog fragments, the top one last.</summary>
        public static IReadOnlyList<object> Dialogs
        {
            get
            {
                lock (_gate)
                {
                    return _dialogs.ToList();
                }
            }
        }

        public static IDictionary<int, Notification> Notifications => NotificationManager.Posted;

        /// <summary>The Intents started for other apps (browser, e-mail, store).</summary>
        public static List<Intent> OutsideIntents { get; } = new List<Intent>();

        /// <summary>An uncaught exception on the UI thread; the host reports it.</summary>
        public static event EventHandler<Exception> Crashed;

        /// <summary>Starts the UI thread, once, with the given settings; a later start clears the state of the one before.</summary>
        public static void Start(HostSettings settings)
        {
            lock (_gate)
            {
                Settings = settings ?? new HostSettings();
                Application.Context = new Application();
                _activities.Clear();
                _dialogs.Clear();
                _queue.Clear();
                _delayed.Clear();
                if (_thread == null)
                {
                    _thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
                    _thread.Start();
                }
            }
            lock (OutsideIntents)
            {
                OutsideIntents.Clear();
            }
            lock (NotificationManager.Posted)
            {
                NotificationManager.Posted.Clear();
            }
        }

        public static void Post(Action action)
        {
            lock (_gate)
            {
                _queue.Enqueue(action);
                Monitor.PulseAll(_gate);
            }
        }

        public static void PostDelayed(Action action, long delayMillis)
        {
            lock (_gate)
            {
                _delayed.Add((DateTime.UtcNow.AddMilliseconds(delayMillis), action));
                Monitor.PulseAll(_gate);
            }
        }

        /// <summary>Runs the action on the UI thread and waits for it (at once when already on it).</summary>
        public static void Invoke(Action action)
        {
            if (IsUiThread)
            {
                action();
                return;
            }
            using var done = new ManualResetEventSlim();
            Exception error = null;
            Post(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
                finally
                {
                    done.Set();
                }
            });
            done.Wait();
            if (error != null)
            {
                throw new AggregateException(error);
            }
        }

        /// <summary>
        /// Waits until the UI has settled: no work queued or run for quietMillis and no delayed post
        /// due within it (or until timeoutMillis passed).
        /// </summary>
        public static void WaitIdle(int quietMillis = 300, int timeoutMillis = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMillis);
            while (DateTime.UtcNow < end)
            {
                lock (_gate)
                {
                    var now = DateTime.UtcNow;
                    var quiet = _queue.Count == 0 && !_busy && (now - _lastWork).TotalMilliseconds >= quietMillis;
                    var dueSoon = _delayed.Any(d => (d.Due - now).TotalMilliseconds < quietMillis);
                    if (quiet && !dueSoon)
                    {
                        return;
                    }
                }
                Thread.Sleep(20);
            }
        }

        private static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext());
            while (true)
            {
                Action action;
                lock (_gate)
                {
                    var now = DateTime.UtcNow;
                    var due = _delayed.FindIndex(d => d.Due <= now);
                    if (due >= 0)
                    {
                        action = _delayed[due].Action;
                        _delayed.RemoveAt(due);
                    }
                    else if (_queue.Count > 0)
                    {
                        action = _queue.Dequeue();
                    }
                    else
                    {
                        var wait = _delayed.Count == 0 ? 100 : Math.Max(1, (int)(_delayed.Min(d => d.Due) - now).TotalMilliseconds);
                        Monitor.Wait(_gate, Math.Min(wait, 100));
                        continue;
                    }
                    _busy = true;
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Crashed?.Invoke(null, e);
                }
                finally
                {
                    lock (_gate)
                    {
                        _busy = false;
                        _lastWork = DateTime.UtcNow;
                    }
                }
            }
        }

        /// <summary>Creates the activity the Intent names and takes it through OnCreate, OnStart and OnResume, on the UI thread.</summary>
        public static void StartActivity(Context from, Intent intent, int requestCode = -1, AndroidX.Fragment.App.Fragment fragment = null)
        {
            Post(() => Activity.Launch(from as Activity, intent, requestCode, fragment));
        }

        internal static void Push(Activity activity)
        {
            lock (_gate)
            {
                _activities.Add(activity);
            }
        }

        internal static void Remove(Activity activity)
        {
            lock (_gate)
            {
                _activities.Remove(activity);
            }
        }

        public static void ShowDialog(object dialog)
        {
            lock (_gate)
            {
                _dialogs.Remove(dialog);
                _dialogs.Add(dialog);
            }
        }

        public static void DismissDialog(object dialog)
        {
            lock (_gate)
            {
                _dialogs.Remove(dialog);
            }
        }

        public static void StartOutside(Intent intent)
        {
            lock (OutsideIntents)
            {
                OutsideIntents.Add(intent);
            }
        }

        private sealed class UiSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                Host.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                Invoke(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}

// The host's part: it does what Android does for the app and no more. It starts the activity marked
// [Activity(MainLauncher = true)] on the UI thread, runs the user's commands as input to the views,
// dialogs and menus on screen, lets the UI settle after each and shows the screen as text (Screen).
// The console program and the tests drive it alike.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace AndroidHost
{
    public sealed class AppHost
    {
        private readonly HostSettings _settings;
        private readonly List<Exception> _crashes = new List<Exception>();

        public AppHost(HostSettings settings = null)
        {
            _settings = settings ?? new HostSettings();
            App = Assembly.Load("Conductor");
            Screen = new Screen(App);
        }

        public Assembly App { get; }
        public Screen Screen { get; }

        /// <summary>Starts the launcher activity, lets the UI settle and gives the screen.</summary>
        public string Start()
        {
            Host.Start(_settings);
            Host.Crashed += OnCrashed;
            System.IO.Directory.CreateDirectory(_settings.FilesDir);
            var launcher = App.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Host.StartActivity(null, new Intent(null, launcher));
            Settle();
            return Show();
        }

        /// <summary>Ends the app: each activity finishes, the top one first.</summary>
        public void Stop()
        {
            Host.Invoke(() =>
            {
                foreach (var activity in Host.Activities.Reverse())
                {
                    activity.Finish();
                }
            });
            Host.WaitIdle();
            Host.Crashed -= OnCrashed;
            // The app's process ends here, and with it the discovery rounds it may have left running.
            Talvora.Core.Abstractions.TalvoraBrowser.Current.StopDiscovery();
        }

        /// <summary>Runs one command, lets the UI settle and gives the screen (after the error, when the command failed).</summary>
        public string Run(string command)
        {
            string error = null;
            try
            {
                error = Execute(command);
            }
            catch (Exception e)
            {
                error = Describe(e is AggregateException a ? a.InnerException : e);
            }
            if (error == null)
            {
                Settle();
            }
            var screen = Show();
            return error == null ? screen : "! " + error + Environment.NewLine + screen;
        }

        /// <summary>Waits until the screen shows the text; false when it has not within the timeout.</summary>
        public bool WaitFor(string text, int timeoutMillis = 20000)
        {
            return WaitFor(screen => screen.Contains(text), timeoutMillis);
        }

        /// <summary>Waits until the screen passes the check; false when it has not within the timeout.</summary>
        public bool WaitFor(Func<string, bool> check, int timeoutMillis = 20000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMillis);
            while (DateTime.UtcNow < end)
            {
                if (check(Show()))
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        public string Show()
        {
            string screen = null;
            Host.Invoke(() => screen = Screen.Print());
            lock (_crashes)
            {
                foreach (var crash in _crashes)
                {
                    screen += "crash: " + Describe(crash) + Environment.NewLine;
                }
            }
            return screen;
        }

        /// <summary>The exception's type and message, and where it was thrown.</summary>
        private static string Describe(Exception e)
        {
            return $"{e.GetType().Name}: {e.Message} {e.StackTrace?.Split('\n').FirstOrDefault()?.Trim()}";
        }

        /// <summary>Lets the UI settle: its queue empty and no work for a short while, and no progress dialog left up (15 s at most).</summary>
        private static void Settle()
        {
            var end = DateTime.UtcNow.AddSeconds(15);
            Host.WaitIdle(400, 15000);
            while (Host.Dialogs.OfType<ProgressDialog>().Any() && DateTime.UtcNow < end)
            {
                Thread.Sleep(100);
                Host.WaitIdle(400, 15000);
            }
        }

        private void OnCrashed(object sender, Exception e)
        {
            lock (_crashes)
            {
                _crashes.Add(e);
            }
        }

        /// <summary>Returns null when done, or why the command could not run.</summary>
        private string Execute(string command)
        {
            var parts = command.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var verb = parts[0];
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            switch (verb)
            {
                case "screen":
                    return null;
                case "wait":
                    return WaitFor(rest) ? null : $"\"{rest}\" not on screen";
                case "back":
                    return OnUi(Back);
                case "dialog":
                    return OnUi(() => PressDialog(rest));
                case "tap":
                    return OnUi(() => Tap(rest));
                case "type":
                    var typed = rest.Split(' ', 2);
                    return OnUi(() => Type(typed[0], typed.Length > 1 ? typed[1] : ""));
                case "longtap":
                    return OnUi(() => LongTap(rest));
                case "seek":
                case "rate":
                    var set = rest.Split(' ');
                    return set.Length == 2 && float.TryParse(set[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value)
                        ? OnUi(() => verb == "seek" ? Seek(set[0], (int)value) : Rate(set[0], value))
                        : $"{verb} ID N";
                case "range":
                    var range = rest.Split(' ');
                    return range.Length == 3 && int.TryParse(range[1], out var low) && int.TryParse(range[2], out var high)
                        ? OnUi(() => Range(range[0], low, high))
                        : "range ID LOW HIGH";
                case "scroll":
                    return OnUi(() => Scroll(rest));
                case "row":
                    return OnUi(() => Row(rest.Split(' ')));
                case "removetask":
                    return OnUi(() =>
                    {
                        Service.RemoveTask(Host.Activities.FirstOrDefault()?.Intent);
                        return null;
                    });
                case "drag":
                    return OnUi(() => Drag(rest.Split(' ')));
                case "swipe":
                    return OnUi(() => Swipe(rest.Split(' ')));
                case "longrow":
                    return OnUi(() => Row(rest.Split(' '), longPress: true));
                case "menu":
                    return OnUi(() => Menu(rest));
                case "pref":
                    return OnUi(() => Pref(rest));
                case "key":
                    return OnUi(() => Key(rest));
                case "start":
                    return OnUi(() => StartActivity(rest.Split(' ')));
                case "link":
                    var link = rest.Split(' ');
                    return link.Length == 2 && int.TryParse(link[1], out var n)
                        ? OnUi(() => Screen.Find(link[0]) is TextView text && text.TapLink(n) ? null : $"no link {n} in {link[0]}")
                        : "link ID N";
                default:
                    return $"unknown command {verb}";
            }
        }

        private static string OnUi(Func<string> action)
        {
            string result = null;
            Host.Invoke(() => result = action());
            return result;
        }

        private static object TopDialog => Host.Dialogs.LastOrDefault();

        private static string Back()
        {
            switch (TopDialog)
            {
                case Dialog dialog:
                    if (dialog.Cancelable)
                    {
                        dialog.Cancel();
                    }
                    return null;
                case PopupMenu popup:
                    popup.Dismiss();
                    return null;
                case ContextMenuPopup contextMenu:
                    Host.DismissDialog(contextMenu);
                    return null;
                case AndroidX.Fragment.App.DialogFragment fragment:
                    fragment.Dismiss();
                    return null;
            }
            var activity = Host.Current;
            if (activity == null)
            {
                return "no activity";
            }
            activity.OnBackPressed();
            return null;
        }

        private static string PressDialog(string which)
        {
            if (TopDialog is not AndroidX.AppCompat.App.AlertDialog dialog)
            {
                return "no alert dialog on screen";
            }
            var parts = which.Split(' ');
            switch (parts[0])
            {
                case "positive":
                    return dialog.Press(DialogButtonType.Positive) ? null : "no positive button";
                case "negative":
                    return dialog.Press(DialogButtonType.Negative) ? null : "no negative button";
                case "neutral":
                    return dialog.Press(DialogButtonType.Neutral) ? null : "no neutral button";
                case "item":
                    return parts.Length > 1 && int.TryParse(parts[1], out var position) && dialog.PressItem(position) ? null : "no such item";
                case "longitem":
                    if (parts.Length < 2 || !int.TryParse(parts[1], out var longPosition) || dialog.Adapter == null || longPosition >= dialog.Adapter.Count)
                    {
                        return "no such item";
                    }
                    dialog.Adapter.GetView(longPosition, null, dialog.ListView);
                    dialog.ListView.PerformItemLongClick(longPosition);
                    return null;
                default:
                    return "dialog positive|negative|neutral|item N|longitem N";
            }
        }

        private string Tap(string id)
        {
            var view = Screen.Find(id);
            if (view == null)
            {
                return $"no view {id}";
            }
            // A disabled view makes the command fail with a message, and the UI is not settled
            // afterwards; on a device, a tap on a disabled view is taken without any click or
            // message.
            if (!view.Enabled)
            {
                return $"{id} is disabled";
            }
            view.DispatchTouch(MotionEventActions.Down);
            view.DispatchTouch(MotionEventActions.Up);
            view.PerformClick();
            return null;
        }

        private string LongTap(string id)
        {
            var view = Screen.Find(id);
            if (view == null)
            {
                return $"no view {id}";
            }
            // Unlike Tap, there is no check for a disabled view here, so the long click runs even
            // on a disabled view, which a long press on a device would not reach.
            view.PerformLongClick();
            return null;
        }

        private string Seek(string id, int progress)
        {
            if (Screen.Find(id) is not SeekBar bar)
            {
                return $"no seek bar {id}";
            }
            bar.Seek(progress);
            return null;
        }

        private string Rate(string id, float rating)
        {
            if (Screen.Find(id) is not RatingBar bar)
            {
                return $"no rating bar {id}";
            }
            bar.Rate(rating);
            return null;
        }

        /// <summary>
        /// Drags the thumbs of the app's two-thumb range bar to ticks LOW and HIGH, as the bar ends a drag:
        /// it keeps the ticks (mLeftIndex, mRightIndex) and tells the listener the app gave it.
        /// </summary>
        private string Range(string id, int low, int high)
        {
            var bar = Screen.Find(id);
            var type = bar?.GetType();
            var labels = type?.GetField("TickLabels", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null) as string[];
            if (labels == null || low < 0 || low > high || high >= labels.Length)
            {
                return $"no range bar {id} with ticks {low} to {high}";
            }
            type.GetField("mLeftIndex").SetValue(bar, low);
            type.GetField("mRightIndex").SetValue(bar, high);
            var listener = type.GetField("mListener", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bar);
            listener?.GetType().GetMethod("OnRangeChangeListener").Invoke(listener, new object[] { bar, low, high, labels[low], labels[high] });
            return null;
        }

        private string Scroll(string args)
        {
            var parts = args.Split(' ');
            if (parts.Length != 2 || parts[1] != "end")
            {
                return "scroll LIST end";
            }
            if (Screen.Find(parts[0]) is not AndroidX.RecyclerView.Widget.RecyclerView list)
            {
                return $"no list {parts[0]}";
            }
            list.ScrollToEnd();
            return null;
        }

        /// <summary>Taps row N of a list (its item view), or the view ID in that row.</summary>
        private string Row(string[] args, bool longPress = false)
        {
            if (args.Length < 2 || !int.TryParse(args[1], out var position))
            {
                return "row LIST N [ID]";
            }
            if (Screen.Find(args[0]) is not ViewGroup list || position < 0 || position >= list.ChildCount)
            {
                return $"no row {args[1]} in {args[0]}";
            }
            var row = list.GetChildAt(position);
            var target = args.Length > 2 ? Screen.Visible(row).FirstOrDefault(v => Screen.IdName(v.Id) == args[2]) : row;
            if (target == null)
            {
                return $"no view {args[2]} in that row";
            }
            if (longPress)
            {
                target.PerformLongClick();
                return null;
            }
            target.PerformClick();
            return null;
        }

        /// <summary>Drags row FROM of a list to TO and lets go.</summary>
        private string Drag(string[] args)
        {
            if (args.Length != 3 || !int.TryParse(args[1], out var from) || !int.TryParse(args[2], out var to))
            {
                return "drag LIST FROM TO";
            }
            var helper = (Screen.Find(args[0]) as AndroidX.RecyclerView.Widget.RecyclerView)?.TouchHelper;
            return helper != null && helper.Drag(from, to) ? null : $"cannot drag row {from} of {args[0]} to {to}";
        }

        /// <summary>Swipes row N of a list away.</summary>
        private string Swipe(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[1], out var row))
            {
                return "swipe LIST N";
            }
            var helper = (Screen.Find(args[0]) as AndroidX.RecyclerView.Widget.RecyclerView)?.TouchHelper;
            return helper != null && helper.Swipe(row, AndroidX.RecyclerView.Widget.ItemTouchHelper.Left) ? null : $"cannot swipe row {row} of {args[0]}";
        }

        private string Type(string id, string text)
        {
            if (Screen.Find(id) is not TextView view)
            {
                return $"no text field {id}";
            }
            // The whole text is set in one assignment, whereas typing on a device goes through the
            // input method one edit at a time.
            view.Text = text;
            return null;
        }

        /// <summary>Taps the item of the popup menu on top, or else of the activity's options menu (or its up arrow).</summary>
        private static string Menu(string title)
        {
            switch (TopDialog)
            {
                case PopupMenu popup:
                    return Tap(popup.Menu, title, popup.Click);
                case ContextMenuPopup contextMenu:
                    return Tap(contextMenu.Menu, title, contextMenu.Click);
            }
            var activity = Host.Current;
            if (activity == null)
            {
                return "no activity";
            }
            if (title == "up" && (activity as AndroidX.AppCompat.App.AppCompatActivity)?.SupportActionBar?.DisplayHomeAsUpEnabled == true)
            {
                activity.SelectOptionsItem(new SimpleMenuItem(Android.Resource.Id.Home, "up"));
                return null;
            }
            return Tap(activity.OptionsMenu, title, item => activity.SelectOptionsItem(item));
        }

        private static string Tap(IMenu menu, string title, Action<IMenuItem> click)
        {
            var item = Screen.MenuItems(menu).FirstOrDefault(i => i.ToString()?.Trim() == title);
            if (item == null)
            {
                return $"no menu item {title} on screen";
            }
            click(item);
            return null;
        }

        /// <summary>Taps the preference; with a value, sets it (a switch: on or off; a list: an entry or its value).</summary>
        private static string Pref(string args)
        {
            var parts = args.Split(' ', 2);
            var key = parts[0];
            var preference = Screen.Preferences().FirstOrDefault(p => p.Key == key);
            if (preference == null)
            {
                return $"no preference {key} on screen";
            }
            if (!preference.Enabled)
            {
                return $"{key} is disabled";
            }
            if (parts.Length == 1)
            {
                preference.Click();
                return null;
            }
            switch (preference)
            {
                case AndroidX.Preference.SwitchPreferenceCompat:
                    preference.Change(parts[1] == "on" || parts[1] == "true");
                    return null;
                case AndroidX.Preference.ListPreference list:
                    var index = Array.IndexOf(list.GetEntries(), parts[1]);
                    preference.Change(index >= 0 ? list.GetEntryValues()[index] : parts[1]);
                    return null;
                default:
                    return $"{key} takes no value";
            }
        }

        /// <summary>Starts an activity of the app by its class name with extras NAME=VALUE (a number is an int), as another app would.</summary>
        private string StartActivity(string[] args)
        {
            // Any Activity subclass of the app is found by its class name, with no check of
            // whether it is exported; on Android, another app can start only an exported activity.
            var type = App.GetTypes().FirstOrDefault(t => t.Name == args[0] && typeof(Activity).IsAssignableFrom(t));
            if (type == null)
            {
                return $"no activity {args[0]}";
            }
            var intent = new Intent(null, type);
            foreach (var extra in args.Skip(1).Select(a => a.Split('=', 2)))
            {
                if (int.TryParse(extra[1], out var number))
                {
                    intent.PutExtra(extra[0], number);
                }
                else
                {
                    intent.PutExtra(extra[0], extra[1]);
                }
            }
            Host.StartActivity(null, intent);
            return null;
        }

        private string Key(string key)
        {
            Keycode code;
            switch (key)
            {
                case "search":
                    // The search action goes to the first visible text field on screen rather than
                    // to the focused one, which is where the input method on Android sends it.
                    if (Screen.Shown().OfType<EditText>().FirstOrDefault() is not EditText field)
                    {
                        return "no text field on screen";
                    }
                    field.PerformEditorAction(Android.Views.InputMethods.ImeAction.Search);
                    return null;
                case "volumeup":
                    code = Keycode.VolumeUp;
                    break;
                case "volumedown":
                    code = Keycode.VolumeDown;
                    break;
                default:
                    return "key search|volumeup|volumedown";
            }
            var e = new KeyEvent(KeyEventActions.Down, code);
            // The key-down goes to the top dialog first and reaches the activity's OnKeyDown only
            // when no dialog takes it. The key-up goes only to a dialog, so with none up the
            // activity never gets OnKeyUp, which Android would send it.
            if (!(TopDialog is Dialog dialog && dialog.DispatchKeyEvent(e)))
            {
                Host.Current?.OnKeyDown(code, e);
            }
            // Letting the key go sends its key-up to the window on top then, which may be a dialog the key-down opened.
            (TopDialog as Dialog)?.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, code));
            return null;
        }
    }
}

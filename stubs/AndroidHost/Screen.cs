// The screen as text: the top activity's visible views, one a line and indented by depth (type, id
// name, text, state, image), then the shown dialogs and menus, notifications and Intents
// for other apps. Also finds a view on screen by its id name (or type name) for the commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Views;
using Android.Widget;

namespace AndroidHost
{
    public sealed class Screen
    {
        private readonly Dictionary<int, string> _ids = new Dictionary<int, string>();
        private readonly Dictionary<int, string> _resources = new Dictionary<int, string>();

        public Screen(Assembly app)
        {
            var resource = app.GetType("Conductor.Resource");
            foreach (var nested in resource?.GetNestedTypes() ?? Type.EmptyTypes)
            {
                foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    var value = (int)field.GetValue(null);
                    if (nested.Name == "Id")
                    {
                        _ids.TryAdd(value, field.Name);
                    }
                    _resources.TryAdd(value, nested.Name.ToLowerInvariant() + "/" + field.Name);
                }
            }
            foreach (var field in typeof(Android.Resource.Id).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
            {
                _ids.TryAdd((int)field.GetValue(null), "android:" + field.Name);
            }
        }

        public string IdName(int id)
        {
            return _ids.TryGetValue(id, out var name) ? name : null;
        }

        /// <summary>The views input goes to: the top dialog's while one is up, else the top activity's.</summary>
        private static IEnumerable<View> Roots()
        {
            var dialog = Host.Dialogs.LastOrDefault();
            if (dialog != null)
            {
                return new[] { DialogView(dialog) }.Where(v => v != null);
            }
            var content = Host.Current?.ContentView;
            return content == null ? Enumerable.Empty<View>() : new[] { content };
        }

        /// <summary>The visible views input goes to.</summary>
        public IEnumerable<View> Shown()
        {
            return Roots().SelectMany(Visible);
        }

        /// <summary>The visible view with that id name, or else the first of that type name.</summary>
        public View Find(string name)
        {
            var views = Shown().ToList();
            return views.FirstOrDefault(v => IdName(v.Id) == name) ?? views.FirstOrDefault(v => v.GetType().Name == name);
        }

        internal static IEnumerable<View> Visible(View view)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                yield break;
            }
            yield return view;
            if (view is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    foreach (var child in Visible(group.GetChildAt(i)))
                    {
                        yield return child;
                    }
                }
            }
        }

        public string Print()
        {
            var text = new StringBuilder();
            var activity = Host.Current;
            text.AppendLine("== " + (activity == null ? "(no activity)" : activity.GetType().Name));
            // The action bar's title, or without one the activity's label (a default action bar shows it).
            var title = (activity as AndroidX.AppCompat.App.AppCompatActivity)?.SupportActionBar is { } bar ? bar.Title : activity?.GetType().GetCustomAttribute<ActivityAttribute>()?.Label;
            if (!string.IsNullOrEmpty(title))
            {
                text.AppendLine($"  title \"{title}\"");
            }
            if (activity?.ContentView != null)
            {
                PrintView(text, activity.ContentView, 1);
            }
            if (activity != null)
            {
                var options = MenuItems(activity.OptionsMenu).Select(i => i.ToString()?.Trim() + (((SimpleMenuItem)i).IconRes != 0 ? " image=" + ImageName(((SimpleMenuItem)i).IconRes) : "")).ToList();
                if ((activity as AndroidX.AppCompat.App.AppCompatActivity)?.SupportActionBar?.DisplayHomeAsUpEnabled == true)
                {
                    options.Insert(0, "up");
                }
                if (options.Count > 0)
                {
                    text.AppendLine("  options: " + string.Join(" | ", options));
                }
            }
            foreach (var preference in Preferences())
            {
                var state = preference is AndroidX.Preference.SwitchPreferenceCompat check ? (check.Checked ? " [on]" : " [off]") : preference is AndroidX.Preference.ListPreference list ? $" ={list.Value}" : "";
                text.AppendLine($"  pref {preference.Key} \"{preference.Title}\" {preference.Summary}{state}{(preference.Enabled ? "" : " [disabled]")}");
            }
            foreach (var dialog in Host.Dialogs)
            {
                PrintDialog(text, dialog);
            }
            lock (Host.Notifications)
            {
                foreach (var notification in Host.Notifications.Values)
                {
                    text.AppendLine($"notification: {notification.Title} | {notification.Text}");
                }
            }
            lock (Host.OutsideIntents)
            {
                foreach (var intent in Host.OutsideIntents)
                {
                    text.AppendLine($"intent: {intent.Action} {intent.Data} {intent.Package}".TrimEnd());
                }
            }
            return text.ToString();
        }

        private static View DialogView(object dialog)
        {
            switch (dialog)
            {
                case AndroidX.AppCompat.App.AlertDialog alert:
                    return alert.View;
                case Dialog plain:
                    return plain.ContentView;
                case AndroidX.Fragment.App.Fragment fragment:
                    return fragment.View;
                default:
                    return null;
            }
        }

        private void PrintDialog(StringBuilder text, object dialog)
        {
            switch (dialog)
            {
                case AndroidX.AppCompat.App.AlertDialog alert:
                    text.AppendLine("-- dialog: " + alert.Title);
                    // With both a message and items, the printed screen shows the items and leaves
                    // out the message; an Android AlertDialog does the reverse, showing the
                    // message and leaving out the list.
                    if (alert.Message != null && alert.Items == null && alert.Adapter == null)
                    {
                        text.AppendLine("  " + alert.Message);
                    }
                    for (var i = 0; i < (alert.Items?.Length ?? 0); i++)
                    {
                        text.AppendLine($"  item {i}: {alert.Items[i]}");
                    }
                    for (var i = 0; i < (alert.Adapter?.Count ?? 0); i++)
                    {
                        text.AppendLine($"  item {i}: {RowText(alert.Adapter.GetView(i, null, alert.ListView))}");
                    }
                    if (alert.View != null)
                    {
                        PrintView(text, alert.View, 1);
                    }
                    var buttons = new[] { Android.Content.DialogButtonType.Positive, Android.Content.DialogButtonType.Negative, Android.Content.DialogButtonType.Neutral }
                        .Where(b => alert.ButtonText(b) != null)
                        .Select(b => $"[{b.ToString().ToLowerInvariant()}: {alert.ButtonText(b)}]");
                    text.AppendLine("  " + string.Join(" ", buttons));
                    break;
                case ProgressDialog progress:
                    text.AppendLine("-- progress: " + progress.Message);
                    break;
                case Dialog plain:
                    text.AppendLine("-- dialog: " + plain.GetType().Name);
                    if (plain.ContentView != null)
                    {
                        PrintView(text, plain.ContentView, 1);
                    }
                    break;
                case PopupMenu popup:
                    text.AppendLine("-- menu");
                    foreach (var item in MenuItems(popup.Menu))
                    {
                        text.AppendLine("  " + item.ToString()?.Trim());
                    }
                    break;
                case ContextMenuPopup contextMenu:
                    text.AppendLine("-- menu");
                    foreach (SimpleMenuItem item in MenuItems(contextMenu.Menu))
                    {
                        text.AppendLine("  " + item.ToString()?.Trim() + (item.Marked ? " [marked]" : ""));
                    }
                    break;
                case AndroidX.Fragment.App.Fragment fragment:
                    text.AppendLine("-- dialog: " + fragment.GetType().Name);
                    if (fragment.View != null)
                    {
                        PrintView(text, fragment.View, 1);
                    }
                    break;
            }
        }

        /// <summary>The preferences with a key of the preference pages shown in the top activity.</summary>
        internal static IEnumerable<AndroidX.Preference.Preference> Preferences()
        {
            var manager = (Host.Current as AndroidX.Fragment.App.FragmentActivity)?.SupportFragmentManager;
            return manager == null ? Enumerable.Empty<AndroidX.Preference.Preference>() : ShownFragments(manager)
                .OfType<AndroidX.Preference.PreferenceFragmentCompat>()
                .Where(f => f.PreferenceScreen != null)
                .SelectMany(f => Flatten(f.PreferenceScreen))
                .Where(p => p.Key != null && p.Visible);
        }

        private static IEnumerable<AndroidX.Fragment.App.Fragment> ShownFragments(AndroidX.Fragment.App.FragmentManager manager)
        {
            foreach (var fragment in manager.Fragments.Where(f => f.IsVisible))
            {
                yield return fragment;
                foreach (var child in ShownFragments(fragment.ChildFragmentManager))
                {
                    yield return child;
                }
            }
        }

        private static IEnumerable<AndroidX.Preference.Preference> Flatten(AndroidX.Preference.Preference preference)
        {
            yield return preference;
            if (preference is AndroidX.Preference.PreferenceGroup group)
            {
                for (var i = 0; i < group.PreferenceCount; i++)
                {
                    foreach (var child in Flatten(group.GetPreference(i)))
                    {
                        yield return child;
                    }
                }
            }
        }

        internal static IEnumerable<IMenuItem> MenuItems(IMenu menu)
        {
            return menu is SimpleMenu simple ? simple.Items.Where(i => i.IsVisible) : Enumerable.Empty<IMenuItem>();
        }

        /// <summary>The texts of a list row's visible views, joined.</summary>
        private static string RowText(View row)
        {
            return string.Join(" | ", Visible(row).OfType<TextView>().Select(t => t.Text).Where(t => t.Length > 0));
        }

        private void PrintView(StringBuilder text, View view, int depth)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                return;
            }
            var line = Describe(view);
            if (line != null)
            {
                text.Append(' ', depth * 2).AppendLine(line);
                depth++;
            }
            if (view is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    if (view is AndroidX.RecyclerView.Widget.RecyclerView)
                    {
                        text.Append(' ', depth * 2).AppendLine($"row {i}");
                        PrintView(text, group.GetChildAt(i), depth + 1);
                        continue;
                    }
                    PrintView(text, group.GetChildAt(i), depth);
                }
            }
        }

        /// <summary>What an image shows: a resource by its name, bytes by their count, a URL or file as itself.</summary>
        private string ImageName(object source)
        {
            if (source is byte[] bytes)
            {
                return $"bytes({bytes.Length})";
            }
            var text = source.ToString();
            return int.TryParse(text, out var id) && _resources.TryGetValue(id, out var name) ? name : text;
        }

        /// <summary>One line for a view that has something to show: an id, a text, a state or an image; null for a plain layout.</summary>
        private string Describe(View view)
        {
            var parts = new List<string> { view.GetType().Name };
            var id = IdName(view.Id);
            if (id != null)
            {
                parts.Add(id);
            }
            var shows = id != null;
            switch (view)
            {
                case CompoundButton check:
                    parts.Add($"\"{check.Text}\"");
                    parts.Add(check.Checked ? "[on]" : "[off]");
                    shows = true;
                    break;
                case AutoCompleteTextView field when field.Adapter?.Count > 0:
                    parts.Add($"\"{field.Text}\"");
                    parts.Add("suggestions: " + string.Join(" | ", Enumerable.Range(0, field.Adapter.Count).Select(i => (field.Adapter.GetView(i, null, null) as TextView)?.Text)));
                    shows = true;
                    break;
                case TextView textView:
                    parts.Add($"\"{textView.Text}\"");
                    shows = true;
                    break;
                case Google.Android.Material.TextField.TextInputLayout input when input.ErrorEnabled:
                    parts.Add($"error=\"{input.Error}\"");
                    shows = true;
                    break;
                case RatingBar rating:
                    parts.Add($"rating={rating.Rating}");
                    shows = true;
                    break;
                case ProgressBar progress:
                    parts.Add($"progress={progress.Progress}/{progress.Max}");
                    shows = true;
                    break;
                case AndroidX.ConstraintLayout.Widget.ConstraintLayout constraints when constraints.AppliedLayout != 0:
                    parts.Add("constraints=" + ImageName(constraints.AppliedLayout));
                    shows = true;
                    break;
                case ImageView image when image.Source != null:
                    parts.Add("image=" + ImageName(image.Source));
                    shows = true;
                    break;
            }
            if (!view.Enabled)
            {
                parts.Add("[disabled]");
            }
            if (view.Background is Android.Graphics.Drawables.ColorDrawable)
            {
                parts.Add("[highlighted]");
                shows = true;
            }
            if (shows && view.Alpha < 1)
            {
                parts.Add($"alpha={view.Alpha}");
            }
            return shows ? string.Join(" ", parts) : null;
        }
    }
}

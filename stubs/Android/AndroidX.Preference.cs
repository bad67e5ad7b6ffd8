// Stand-in for AndroidX Preference (AndroidX.Preference).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;
using Android.Content;
using Android.OS;
using Android.Views;

namespace AndroidX.Preference
{
    public class Preference : Java.Lang.Object
    {
        public Preference(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public string Key { get; set; }
        public string Title { get; set; }
        public string Summary { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public bool Selectable { get; set; } = true;
        public bool IconSpaceReserved { get; set; } = true;
        public PreferenceGroup Parent { get; internal set; }

        public event EventHandler<PreferenceClickEventArgs> PreferenceClick;
        public event EventHandler<PreferenceChangeEventArgs> PreferenceChange;

        public void SetTitle(int titleResId)
        {
            Title = Context.GetString(titleResId);
        }

        public void SetSummary(int summaryResId)
        {
            Summary = Context.GetString(summaryResId);
        }

        /// <summary>
        /// Empty in this stub, unlike AndroidX, where it fills the holder's title, summary and icon
        /// views.
        /// </summary>
        public virtual void OnBindViewHolder(PreferenceViewHolder holder)
        {
        }

        /// <summary>Whether its value is kept in the default shared preferences (android:persistent).</summary>
        internal bool Persistent { get; set; } = true;

        /// <summary>A tap on the preference (the host's input): its own click first (a switch flips), then PreferenceClick.</summary>
        internal void Click()
        {
            OnClick();
            PreferenceClick?.Invoke(this, new PreferenceClickEventArgs(true, this));
        }

        internal virtual void OnClick()
        {
        }

        /// <summary>
        /// The user picks a new value (the host's input): PreferenceChange runs before it is
        /// stored, and Handled = false rejects it. Gives whether it was stored.
        /// </summary>
        internal bool Change(object newValue)
        {
            var args = new PreferenceChangeEventArgs(true, this, newValue is string text ? new Java.Lang.String(text) : Java.Lang.Object.Box(newValue));
            PreferenceChange?.Invoke(this, args);
            if (!args.Handled)
            {
                return false;
            }
            SetValue(newValue);
            if (Persistent && Key != null)
            {
                PreferenceManager.Default.Put(Key, newValue);
            }
            return true;
        }

        internal virtual void SetValue(object value)
        {
        }

        internal virtual Preference Find(string key)
        {
            return Key == key ? this : null;
        }

        public class PreferenceClickEventArgs : EventArgs
        {
            public PreferenceClickEventArgs(bool handled, Preference preference)
            {
                Handled = handled;
                Preference = preference;
            }

            public bool Handled { get; set; }
            public Preference Preference { get; }
        }

        public class PreferenceChangeEventArgs : EventArgs
        {
            public PreferenceChangeEventArgs(bool handled, Preference preference, Java.Lang.Object newValue)
            {
                Handled = handled;
                Preference = preference;
                NewValue = newValue;
            }

            public bool Handled { get; set; }
            public Preference Preference { get; }
            public Java.Lang.Object NewValue { get; }
        }
    }

    public abstract class PreferenceGroup : Preference
    {
        private readonly List<Preference> _preferences = new List<Preference>();

        protected PreferenceGroup(Context context) : base(context)
        {
        }

        public int PreferenceCount => _preferences.Count;

        public Preference GetPreference(int index)
        {
            return _preferences[index];
        }

        /// <summary>One already in the group stays as it is; one in another group can't be added.</summary>
        public bool AddPreference(Preference preference)
        {
            if (_preferences.Contains(preference))
            {
                return true;
            }
            if (preference.Parent != null)
            {
                throw new InvalidOperationException("Preference already has a parent.");
            }
            preference.Parent = this;
            _preferences.Add(preference);
            return true;
        }

        public bool RemovePreference(Preference preference)
        {
            if (preference == null)
            {
                throw new ArgumentNullException(nameof(preference));
            }
            if (!_preferences.Remove(preference))
            {
                return false;
            }
            preference.Parent = null;
            return true;
        }

        internal override Preference Find(string key)
        {
            if (Key == key)
            {
                return this;
            }
            foreach (var preference in _preferences)
            {
                var found = preference.Find(key);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class PreferenceCategory : PreferenceGroup
    {
        public PreferenceCategory(Context context) : base(context)
        {
        }
    }

    public sealed class PreferenceScreen : PreferenceGroup
    {
        internal PreferenceScreen(Context context) : base(context)
        {
        }
    }

    public class SwitchPreferenceCompat : Preference
    {
        public SwitchPreferenceCompat(Context context) : base(context)
        {
        }

        /// <summary>
        /// Setting it here only changes the property, while AndroidX's setChecked also persists the
        /// value and refreshes the row.
        /// </summary>
        public bool Checked { get; set; }

        internal override void OnClick()
        {
            Change(!Checked);
        }

        internal override void SetValue(object value)
        {
            Checked = (bool)value;
        }
    }

    public class ListPreference : Preference
    {
        private string[] _entries;
        private string[] _entryValues;

        public ListPreference(Context context) : base(context)
        {
        }

        /// <summary>
        /// Setting it here only changes the property, while AndroidX's setValue also persists the
        /// string and refreshes the row.
        /// </summary>
        public string Value { get; set; }

        internal override void SetValue(object value)
        {
            Value = (string)value;
        }

        public string[] GetEntries()
        {
            return _entries;
        }

        public string[] GetEntryValues()
        {
            return _entryValues;
        }

        public void SetEntries(string[] entries)
        {
            _entries = entries;
        }

        public void SetEntries(int entriesResId)
        {
            _entries = Context.Resources.GetStringArray(entriesResId);
        }

        public void SetEntryValues(string[] entryValues)
        {
            _entryValues = entryValues;
        }

        public void SetEntryValues(int entryValuesResId)
        {
            _entryValues = Context.Resources.GetStringArray(entryValuesResId);
        }

        /// <summary>No-op without entry values; an index out of range throws.</summary>
        public void SetValueIndex(int index)
        {
            if (_entryValues != null)
            {
                Value = _entryValues[index];
            }
        }

        public int FindIndexOfValue(string value)
        {
            return value == null || _entryValues == null ? -1 : Array.IndexOf(_entryValues, value);
        }
    }

    public class PreferenceViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
    {
        public PreferenceViewHolder(View itemView) : base(itemView)
        {
        }

        public View FindViewById(int id)
        {
            return ItemView.FindViewById(id);
        }
    }

    /// <summary>
    /// A page of preferences: OnCreatePreferences runs in OnCreate, with the root key of its
    /// arguments; AddPreferencesFromResource reads the xml screen.
    /// </summary>
    public abstract class PreferenceFragmentCompat : AndroidX.Fragment.App.Fragment
    {
        public const string ArgPreferenceRoot = "androidx.preference.PreferenceFragmentCompat.PREFERENCE_ROOT";

        private static readonly XNamespace _android = "http://schemas.android.com/apk/res/android";

        public abstract void OnCreatePreferences(Bundle savedInstanceState, string rootKey);

        public virtual PreferenceScreen PreferenceScreen { get; set; }

        public virtual AndroidX.Fragment.App.Fragment CallbackFragment => null;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            OnCreatePreferences(savedInstanceState, Arguments?.GetString(ArgPreferenceRoot));
        }

        /// <summary>The list the preferences are shown in; the host shows the preferences themselves.</summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // A bare list with no adapter or layout manager, unlike AndroidX, which inflates its
            // layout and fills the list with the screen's preferences.
            return new AndroidX.RecyclerView.Widget.RecyclerView(Context);
        }

        /// <summary>Adds the xml screen's preferences to the page's screen (made from it when there is none).</summary>
        public void AddPreferencesFromResource(int preferencesResId)
        {
            var file = Android.Content.Res.AppResources.File(preferencesResId) ?? throw new Android.Content.Res.AppResources.NotFoundException(preferencesResId);
            var root = XDocument.Load(file).Root;
            if (PreferenceScreen == null)
            {
                var screen = new PreferenceScreen(Context);
                Apply(root, screen);
                AddChildren(root, screen);
                PreferenceScreen = screen;
            }
            else
            {
                AddChildren(root, PreferenceScreen);
            }
        }

        private void AddChildren(XElement element, PreferenceGroup group)
        {
            foreach (var child in element.Elements())
            {
                Preference preference;
                switch (child.Name.LocalName)
                {
                    case "PreferenceCategory":
                        preference = new PreferenceCategory(Context);
                        break;
                    case "PreferenceScreen":
                        preference = new PreferenceScreen(Context);
                        break;
                    case "SwitchPreferenceCompat":
                        preference = new SwitchPreferenceCompat(Context);
                        break;
                    case "ListPreference":
                        preference = new ListPreference(Context);
                        break;
                    // Any other element becomes a plain Preference in this stub, while AndroidX
                    // inflates the class that the element names.
                    default:
                        preference = new Preference(Context);
                        break;
                }
                Apply(child, preference);
                group.AddPreference(preference);
                if (preference is PreferenceGroup inner)
                {
                    AddChildren(child, inner);
                }
            }
        }

        /// <summary>key, title, summary, enabled, persistent, entries and entryValues; a kept value is read back.</summary>
        private void Apply(XElement element, Preference preference)
        {
            string Attribute(string name) => Android.Content.Res.AppResources.Text((string)element.Attribute(_android + name));
            preference.Key = Attribute("key");
            preference.Title = Attribute("title");
            preference.Summary = Attribute("summary");
            preference.Enabled = Attribute("enabled") != "false";
            preference.Persistent = Attribute("persistent") != "false";
            if (preference is ListPreference list)
            {
                var entries = (string)element.Attribute(_android + "entries");
                var values = (string)element.Attribute(_android + "entryValues");
                if (entries != null)
                {
                    list.SetEntries(Android.Content.Res.AppResources.Reference(entries));
                }
                if (values != null)
                {
                    list.SetEntryValues(Android.Content.Res.AppResources.Reference(values));
                }
            }
            var defaultValue = Attribute("defaultValue");
            if (defaultValue != null)
            {
                preference.SetValue(preference is SwitchPreferenceCompat ? defaultValue == "true" : defaultValue);
            }
            if (preference.Persistent && preference.Key != null && PreferenceManager.Default.TryGet(preference.Key, out var kept))
            {
                preference.SetValue(kept);
            }
        }

        /// <summary>The preference with that key in the screen (the screen itself too), null if none.</summary>
        public Preference FindPreference(string key)
        {
            // A null key here matches the first preference that has no key, unlike AndroidX's
            // findPreference, which throws on a null key.
            return PreferenceScreen?.Find(key);
        }
    }

    public static class PreferenceManager
    {
        internal static SharedPreferences Default { get; } = new SharedPreferences();

        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            // The context is ignored, so every caller gets one store kept as JSON, not Android's
            // per-package shared-preferences XML file.
            return Default;
        }

        /// <summary>
        /// The app's default shared preferences, kept as JSON in the app's files folder
        /// (shared_prefs.json); an editor's changes are written at Commit.
        /// </summary>
        internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
        {
            private readonly object _lock = new object();

            private static string FilePath => Path.Combine(Android.App.Host.Settings.FilesDir, "shared_prefs.json");

            public bool GetBoolean(string key, bool defValue)
            {
                // A stored value that is not a bool gives defValue here, where Android's
                // getBoolean throws ClassCastException.
                return TryGet(key, out var value) && value is bool b ? b : defValue;
            }

            public ISharedPreferencesEditor Edit()
            {
                return new Editor(this);
            }

            internal bool TryGet(string key, out object value)
            {
                if (Read().TryGetValue(key, out var element))
                {
                    value = element.ValueKind == JsonValueKind.True || element.ValueKind == JsonValueKind.False ? element.GetBoolean() : (object)element.ToString();
                    return true;
                }
                value = null;
                return false;
            }

            internal void Put(string key, object value)
            {
                Write(new Dictionary<string, object> { { key, value } });
            }

            private Dictionary<string, JsonElement> Read()
            {
                lock (_lock)
                {
                    return File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                }
            }

            internal void Write(Dictionary<string, object> changes)
            {
                lock (_lock)
                {
                    var values = Read().ToDictionary(pair => pair.Key, pair => (object)pair.Value);
                    foreach (var change in changes)
                    {
                        values[change.Key] = change.Value;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
                }
            }
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences _preferences;
            private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();

            public Editor(SharedPreferences preferences)
            {
                _preferences = preferences;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value)
            {
                _changes[key] = value;
                return this;
            }

            public bool Commit()
            {
                _preferences.Write(_changes);
                // Always true here, and a failed write throws instead, while Android's commit
                // returns false when the write fails.
                return true;
            }
        }
    }
}

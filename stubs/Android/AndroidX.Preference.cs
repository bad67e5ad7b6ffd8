// Stand-in for AndroidX Preference (AndroidX.Preference).
using System;
using System.Collections.Generic;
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

        public virtual void OnBindViewHolder(PreferenceViewHolder holder)
        {
        }

        /// <summary>A tap on the preference (the host's input).</summary>
        internal void Click()
        {
            PreferenceClick?.Invoke(this, new PreferenceClickEventArgs(true, this));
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

        /// <summary>A preference that has a parent already can't be added.</summary>
        public bool AddPreference(Preference preference)
        {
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

        public bool Checked { get; set; }
    }

    public class ListPreference : Preference
    {
        private string[] _entries;
        private string[] _entryValues;

        public ListPreference(Context context) : base(context)
        {
        }

        public string Value { get; set; }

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

    public abstract class PreferenceFragmentCompat : AndroidX.Fragment.App.Fragment
    {
        public const string ArgPreferenceRoot = "androidx.preference.PreferenceFragmentCompat.PREFERENCE_ROOT";

        public abstract void OnCreatePreferences(Bundle savedInstanceState, string rootKey);

        public virtual PreferenceScreen PreferenceScreen { get; set; }

        public virtual AndroidX.Fragment.App.Fragment CallbackFragment => null;

        /// <summary>Sets the screen of the preferences xml; its content comes with the host.</summary>
        public void AddPreferencesFromResource(int preferencesResId)
        {
            PreferenceScreen = new PreferenceScreen(Context);
        }

        /// <summary>The preference with that key in the screen (the screen itself too), null if none.</summary>
        public Preference FindPreference(string key)
        {
            return PreferenceScreen?.Find(key);
        }
    }

    public static class PreferenceManager
    {
        private static readonly SharedPreferences _default = new SharedPreferences();

        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return _default;
        }

        private sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
        {
            private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

            public bool GetBoolean(string key, bool defValue)
            {
                lock (_values)
                {
                    return _values.TryGetValue(key, out var value) && value is bool b ? b : defValue;
                }
            }

            public ISharedPreferencesEditor Edit()
            {
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value)
            {
                lock (_values)
                {
                    _values[key] = value;
                }
                return this;
            }

            public bool Commit()
            {
                return true;
            }
        }
    }
}

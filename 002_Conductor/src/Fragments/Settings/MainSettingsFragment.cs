/*
 * Builds the top-level settings menu from the preference XML and sends each entry to its own
 * sub-screen. OnCreatePreferences looks up every entry by key, attaches its click handler and
 * subscribes to the helper's connect and disconnect events. Those events run on the UI thread and
 * use UpdateCapability to enable or disable entries and UpdateName to refresh the device summary.
 * Most clicks go through PushSettingsFragment, which adds the sub-screen over this menu in the
 * shared container, hides the menu and records a back-stack entry. The NAS entry opens an activity
 * instead, and the device entry opens a browser dialog.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Preference;

using Talvora.Core;
using Talvora.Core.Player;

using Fragment = AndroidX.Fragment.App.Fragment;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;

namespace Conductor.Fragments.Settings
{
    public class MainSettingsFragment : PreferenceFragmentCompat, IStackFragment
    {
        // Talvora Category
        PreferenceCategory talvoraCategory;
        Preference settingsTalvora;
        /// <summary>
        /// Kept as a field even though it is removed from the category as soon as the XML loads, so
        /// it never shows in the menu.
        /// </summary>
        Preference settingsOtherRooms;
        Preference settingsTalvoraBasic;
        Preference settingsDiskInfo;
        Preference settingsScanner;

        // App Category
        Preference settingsGeneral;

        // Monitoring Category
        Preference settingsUpgrade;
        Preference settingsStreaming;
        Preference settingsVersion;

        // Technical Category
        Preference settingsAdvanced;
        /// <summary>
        /// Kept as a field so OnTalvoraConnected can take this entry out of the category and put it
        /// back in as the connected model changes.
        /// </summary>
        Preference settingsACS;
        Preference settingsMQA;
        Preference settingsNAS;

        // Miscellaneous
        Preference settingsClone;
        Preference settingsHelp;
        Preference settingsFileShare;
        Preference settingsFrontDisplay;

        /// <summary>
        /// Set on every OnCreatePreferences, so it points to the most recently created instance,
        /// and cleared when that instance is destroyed.
        /// </summary>
        public static MainSettingsFragment Instance;

        /// <summary>
        /// Returning this makes the preference library treat the menu itself as the target for its
        /// preference callbacks.
        /// </summary>
        public override Fragment CallbackFragment => this;

        /// <summary>
        /// Maps the interface member onto the fragment's own saved-state flag, so callers that only
        /// hold an IStackFragment can check it before running transactions.
        /// </summary>
        bool IStackFragment.IsStateSaved => base.IsStateSaved;
        public bool ShouldPopBackStack { get; set; }

        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            // This is null when no device is selected. In that case UpdateName shows the
            // unselected message and UpdateCapability disables the device-dependent entries.
            var talvora = TalvoraHelper.CurrentTalvora;

            // This must run before any FindPreference call. Otherwise the lookups return null and
            // the handler subscriptions below throw.
            AddPreferencesFromResource(Resource.Xml.preference);

            Instance = this;

            talvoraCategory = (PreferenceCategory)FindPreference("talvora_category");

            var settingsCurrentRoom = FindPreference("settings_room");
            settingsOtherRooms = FindPreference("settings_rooms");

            // Both room entries are dropped right after loading. The current-room entry is kept
            // only in a local variable and is not reachable again.
            talvoraCategory.RemovePreference(settingsCurrentRoom);
            talvoraCategory.RemovePreference(settingsOtherRooms);

            settingsTalvora = FindPreference("settings_talvora");
            settingsTalvora.PreferenceClick += SettingsTalvora_PreferenceClick;
            UpdateName(settingsTalvora, talvora);

            settingsTalvoraBasic = FindPreference("settings_talvora_basic");
            settingsTalvoraBasic.PreferenceClick += SettingsTalvoraBasic_PreferenceClick;

            settingsDiskInfo = FindPreference("settings_disk_information");
            settingsDiskInfo.PreferenceClick += SettingsDiskInfo_PreferenceClick;

            settingsScanner = FindPreference("settings_scanner");
            settingsScanner.PreferenceClick += SettingsScanner_PreferenceClick;

            settingsGeneral = FindPreference("settings_general");
            settingsGeneral.PreferenceClick += SettingsGeneral_PreferenceClick;

            settingsUpgrade = FindPreference("settings_upgrade");
            settingsUpgrade.PreferenceClick += SettingsUpgrade_PreferenceClick;

            settingsStreaming = FindPreference("settings_streaming");
            settingsStreaming.PreferenceClick += SettingsStreaming_PreferenceClick;

            settingsVersion = FindPreference("settings_version");
            settingsVersion.PreferenceClick += SettingsVersion_PreferenceClick;

            settingsAdvanced = FindPreference("settings_advanced");
            settingsAdvanced.PreferenceClick += SettingsAdvanced_PreferenceClick;

            settingsACS = FindPreference("settings_acs");
            settingsACS.PreferenceClick += SettingsACS_PreferenceClick;

            settingsMQA = FindPreference("settings_mqa");
            settingsMQA.PreferenceClick += SettingsMQA_PreferenceClick;

            settingsNAS = FindPreference("settings_nas");
            settingsNAS.PreferenceClick += SettingsNAS_PreferenceClick;

            settingsClone = FindPreference("settings_clone");
            settingsClone.PreferenceClick += SettingsClone_PreferenceClick;

            settingsHelp = FindPreference("settings_help");
            settingsHelp.PreferenceClick += SettingsHelp_PreferenceClick;

            settingsFileShare = FindPreference("settings_file");
            settingsFileShare.PreferenceClick += SettingsFileShare_PreferenceClick;

            settingsFrontDisplay = FindPreference("settings_amoled");
            settingsFrontDisplay.PreferenceClick += SettingsFrontDisplay_PreferenceClick;

            // With a null device this disables twelve entries. The device picker, General, Version
            // and Help stay usable. The ACS entry is not removed here; that happens only when a
            // connect event arrives.
            UpdateCapability(talvora);

            // Subscribed when the preferences are created and removed in OnDestroy, so the menu
            // follows connects and disconnects for as long as it lives, its view recreated or not.
            TalvoraHelper.TalvoraConnected += OnTalvoraConnected;
            // These are static events. If OnDestroy did not remove the handlers, the helper would
            // keep this fragment alive and keep calling into it.
            TalvoraHelper.TalvoraDisconnected += OnTalvoraDisconnected;
        }

        /// <summary>
        /// Hiding a fragment does not tell its child fragments, so the new hidden state is passed
        /// on to each of them here.
        /// </summary>
        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);

            foreach (var fragment in ChildFragmentManager.Fragments)
                fragment.OnHiddenChanged(hidden);
        }

        public override void OnResume()
        {
            base.OnResume();

            this.OnResume(ChildFragmentManager);
        }

        #region SettingsFrontDisplay_PreferenceClick
        void SettingsFrontDisplay_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            PushSettingsFragment(e.Preference.Title, new FrontDisplay.SettingsFrontDisplay());
        }
        #endregion

        #region SettingsFileShare_PreferenceClick
        void SettingsFileShare_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            PushSettingsFragment(e.Preference.Title, new FileShare.SettingsTalvoraFileShare());
        }
        #endregion

        #region SettingsHelp_PreferenceClick
        void SettingsHelp_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            PushSettingsFragment(e.Preference.Title, new Help.SettingsHelp());
        }
        #endregion

        #region SettingsClone_PreferenceClick
        void SettingsClone_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            PushSettingsFragment(e.Preference.Title, new Clone.SettingsClone());
        }
        #endregion

        #region SettingsDiskInfo_PreferenceClick
        void SettingsDiskInfo_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            PushSettingsFragment(e.Preference.Title, new DiskInfo.SettingsDiskInfo());
        }
        #endregion

        #region SettingsNAS_PreferenceClick
        void SettingsNAS_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            // This entry starts a separate activity, so no back-stack entry is added and the
            // action bar title is not changed.
            var intent = new Intent(Context, typeof(NAS.SettingsNASList));
            StartActivity(intent);
        }
        #endregion

        #region SettingsMQA_PreferenceClick
        void SettingsMQA_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            PushSettingsFragment(e.Preference.Title, new MQA.SettingsMQA());
        }
        #endregion

        #region SettingsACS_PreferenceClick
        void SettingsACS_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            PushSettingsFragment(e.Preference.Title, new ACS.SettingsACS());
        }
        #endregion

        #region UpdateCapability
        /// <summary>
        /// Entries are enabled exactly when a device is given. The default null is what the
        /// disconnect handler relies on to disable everything at once.
        /// </summary>
        void UpdateCapability(ITalvora talvora = null)
        {
            var enabled = talvora != null;

            settingsTalvoraBasic.Enabled = enabled;
            settingsDiskInfo.Enabled = enabled;
            settingsScanner.Enabled = enabled;
            settingsFrontDisplay.Enabled = enabled;
            settingsUpgrade.Enabled = enabled;
            settingsAdvanced.Enabled = enabled;
            settingsACS.Enabled = enabled;
            settingsMQA.Enabled = enabled;
            settingsStreaming.Enabled = enabled;
            settingsFileShare.Enabled = enabled;
            settingsClone.Enabled = enabled;
            settingsNAS.Enabled = enabled;
        }
        #endregion

        #region SettingsAdvanced_PreferenceClick
        void SettingsAdvanced_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            PushSettingsFragment(e.Preference.Title, new Advanced.SettingsAdvanced());
        }
        #endregion

        #region SettingsVersion_PreferenceClick
        void SettingsVersion_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            PushSettingsFragment(e.Preference.Title, new Version.SettingsVersion());
        }
        #endregion

        #region SettingsStreaming_PreferenceClick
        void SettingsStreaming_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            PushSettingsFragment(e.Preference.Title, new Streaming.SettingsStreaming());
        }
        #endregion

        #region SettingsUpgrade_PreferenceClick
        void SettingsUpgrade_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            PushSettingsFragment(e.Preference.Title, new Upgrade.SettingsUpgrade());
        }
        #endregion

        #region SettingsGeneral_PreferenceClick
        void SettingsGeneral_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            PushSettingsFragment(e.Preference.Title,new General.SettingsGeneral());
        }
        #endregion

        #region SettingsTalvora_PreferenceClick
        void SettingsTalvora_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            // Opens the device picker dialog instead of pushing a sub-screen, so this entry never
            // creates a back-stack entry.
            MainActivityHelper.ShowTalvoraBrowserDialog(Activity);
        }
        #endregion

        #region SettingsScanner_PreferenceClick
        void SettingsScanner_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            PushSettingsFragment(e.Preference.Title, new Scanner.SettingsScanner());
        }
        #endregion

        /// <summary>
        /// Every sub-screen click ends here with the clicked entry's title. The new fragment is
        /// placed on top of the menu instead of replacing it.
        /// </summary>
        public void PushSettingsFragment(string title, Fragment fragment)
        {
            // 현재 선택된 preference와 매핑시켜서 state를 저장할 수 있도록 한다.
            var bundle = new Bundle();
            // A PreferenceFragmentCompat reads this argument when it is created and gets it back
            // as the rootKey in its own OnCreatePreferences.
            bundle.PutString(PreferenceFragmentCompat.ArgPreferenceRoot, PreferenceScreen.Key);
            fragment.Arguments = bundle;

            var transaction = ParentFragmentManager.BeginTransaction();
            transaction.SetTransition(FragmentTransaction.TransitFragmentOpen);
            // Add plus Hide keeps this menu alive behind the sub-screen, with its fields and event
            // subscriptions intact. Popping the entry removes the child and shows the menu again.
            // The screen key serves as both the fragment tag and the back-stack name.
            transaction.Add(Resource.Id.container, fragment, PreferenceScreen.Key);
            transaction.Hide(this);
            transaction.AddToBackStack(PreferenceScreen.Key);
            // This does not throw if the activity has already saved its state, but then the
            // transaction can be lost when the state is restored.
            transaction.CommitAllowingStateLoss();

            // 타이틀 설정
            MainActivity.Instance.SupportActionBar.Title = title;
        }

        #region SettingsTalvoraBasic_PreferenceClick
        void SettingsTalvoraBasic_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            PushSettingsFragment(e.Preference.Title, new TalvoraBasic.SettingsTalvoraBasic());
        }
        #endregion

        /// <summary>
        /// Unsubscribes from the static helper events so a destroyed menu stops receiving them.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();

            TalvoraHelper.TalvoraConnected -= OnTalvoraConnected;
            TalvoraHelper.TalvoraDisconnected -= OnTalvoraDisconnected;

            // The reference is cleared only if it still points to this instance. A newer menu that
            // has already set Instance in its own OnCreatePreferences keeps its reference.
            if (Instance == this)
                Instance = null;
        }

        #region UpdateName
        void UpdateName(Preference pref, ITalvora talvora = null)
        {
            if (talvora != null)
                pref.Summary = string.Format("{0} ({1})", talvora.Name, talvora.ConnectionInfo.IPV4Address);
            else
                pref.SetSummary(Resource.String.message_talvora_unselected);
        }
        #endregion

        #region OnTalvoraConnected
        void OnTalvoraConnected(object sender, EventArgs e)
        {
            // The event's sender is expected to be the device itself. Any other sender is ignored
            // and the menu is left unchanged.
            var talvora = sender as ITalvora;
            if (talvora == null)
                return;

            // Connect events can arrive off the main thread. Preference changes are therefore
            // queued onto the UI thread.
            Activity.RunOnUiThread(() =>
            {
                UpdateCapability(talvora);
                UpdateName(settingsTalvora, talvora);

                // Removing the entry for ACS models and adding it back for every other model makes
                // the category follow the most recently connected device.
                if (talvora.Model.IsACS())
                    talvoraCategory.RemovePreference(settingsACS);
                else
                    talvoraCategory.AddPreference(settingsACS);
            });
        }
        #endregion

        #region OnTalvoraDisconnected
        void OnTalvoraDisconnected(object sender, EventArgs e)
        {
            Activity.RunOnUiThread(() =>
            {
                UpdateCapability();
                UpdateName(settingsTalvora);
                this.PopBackStack(ParentFragmentManager);
            });
        }
        #endregion
    }



    /// <summary>
    /// A shorter push helper with no transition, no tag, no back-stack name and no title change.
    /// Commit throws if the activity has already saved its state.
    /// </summary>
    public static class SettingsUtil
    {
        public static void PushSettingsFragment(this Fragment parentFragment, Fragment childFragment)
        {
            var transaction = parentFragment.ParentFragmentManager.BeginTransaction();
            transaction.Add(Resource.Id.container, childFragment, null);
            transaction.Hide(parentFragment);
            transaction.AddToBackStack(null);
            transaction.Commit();
        }
    }
}

/*
 * Settings screen that links the current player to an ACS unit, then changes or removes that link.
 * OnCreatePreferences wires three preference rows, stores the current player in talvora and wraps
 * it in an ACSSettings; UpdateUI maps the loaded state of that wrapper onto row titles and enabled
 * flags. The click handlers share those two fields. Selecting lists the connectable units,
 * resolves and registers the chosen one, reconciles locales through SyncLanguageAsync, asks for
 * confirmation and then connects; the connected row offers a reconnect, and the disconnect row
 * removes the link. Each long step runs through ActivityHelper.RunOnBackgroundWithDialog.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net.Wifi;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Talvora.Core;
using Talvora.Core.Player;
using Talvora.Core.Player.DeviceControl;
using Conductor.Util;
using AndroidX.Preference;
using Android.OS;
using Conductor.Adapters;
using System.Linq;
using Talvora.Core.Abstractions;
using System.Threading.Tasks;

namespace Conductor.Fragments.Settings.ACS
{
    class SettingsACS : PreferenceFragmentCompat
    {
        Preference connectedACS;
        Preference selectACS;
        Preference disconnectACS;
        /// <summary>
        /// Captured once in OnCreatePreferences; while it is null, every click handler returns at
        /// once.
        /// </summary>
        ITalvora talvora;

        /// <summary>
        /// Its Name, Ip, MacAddress and IsConnected reflect the last LoadInformation call, which
        /// UpdateUI makes before it reads them.
        /// </summary>
        ACSSettings acsSettings;
        /// <summary>
        /// Preferences are found and their click handlers attached before the null check, so the
        /// rows exist even with no current player; the handlers then return early because talvora
        /// or acsSettings stays null.
        /// </summary>
        public async override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            AddPreferencesFromResource(Resource.Xml.settings_acs_preferences);

            connectedACS = FindPreference("connected_acs");
            connectedACS.PreferenceClick += ConnectedACS_PreferenceClick;

            selectACS = FindPreference("select_acs");
            selectACS.PreferenceClick += SelectACS_PreferenceClick;

            disconnectACS = FindPreference("disconnect_acs");
            disconnectACS.PreferenceClick += DisconnectACS_PreferenceClick;

            this.talvora = TalvoraHelper.CurrentTalvora;

            if (this.talvora is null)
            {
                return;
            }

            this.acsSettings = new ACSSettings(talvora);

            await UpdateUI(acsSettings);
        }

        /// <summary>
        /// Acts only when a unit name is already known. After the user confirms the restart, it
        /// reconnects and refreshes the rows before reporting, so the rows are current whether the
        /// reconnect worked or not.
        /// </summary>
        async void ConnectedACS_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            if (talvora is null || acsSettings is null || string.IsNullOrEmpty(acsSettings.Name))
            {
                return;
            }

            string talvoraName = talvora.Name;
            if (!await DialogBuilder.ShowOkayCancelDialog(Context, Resource.String.confirm,
                GetString(Resource.String.toast_restart_aCS, talvoraName)))
            {
                return;
            }

            bool isConnected = await ActivityHelper.RunOnBackgroundWithDialog(Context, acsSettings.Reconnect());
            await UpdateUI(acsSettings);

            if (!isConnected)
            {
                DialogBuilder.Create(Context)
                .SetTitle(Resource.String.error)
                .SetMessage(GetString(Resource.String.error_resolution, acsSettings.Name))
                .SetPositiveButton(Resource.String.ok, (s, ev) => { })
                .Show();
                return;
            }

            DialogBuilder.Create(Context)
                .SetTitle(Resource.String.done)
                .SetMessage(GetString(Resource.String.warn_restart_manually, talvoraName))
                .SetPositiveButton(Resource.String.ok, (_s, _e) => { })
                .Show();
        }

        /// <summary>
        /// Maps three states: connected (name plus IP and MAC summary), named but not connected
        /// (name plus error summary), and no unit. In the first two the select row is disabled, so
        /// a different unit can be chosen only after disconnecting.
        /// </summary>
        async Task UpdateUI(ACSSettings acsSettings)
        {
            await ActivityHelper.RunOnBackgroundWithDialog(Context, acsSettings.LoadInformation());

            if (acsSettings.IsConnected)
            {
                selectACS.Enabled = false;
                disconnectACS.Enabled = true;
                connectedACS.Title = acsSettings.Name;
                connectedACS.Summary = $"{acsSettings.Ip}\n{acsSettings.MacAddress}";
            }
            else if (!acsSettings.IsConnected && !string.IsNullOrEmpty(acsSettings.Name))
            {
                selectACS.Enabled = false;
                disconnectACS.Enabled = true;
                connectedACS.Title = acsSettings.Name;
                connectedACS.SetSummary(Resource.String.error_acs_not_connected);
            }
            else
            {
                selectACS.Enabled = true;
                disconnectACS.Enabled = false;
                connectedACS.SetTitle(Resource.String.Not_Connected);
                connectedACS.Summary = string.Empty; // to prevent recycling showing previous ACS' Name and Ip address;
            }
        }

        /// <summary>
        /// The confirmation text joins two strings with a blank line. Once Disconnect completes,
        /// the rows are refreshed and the done dialog follows.
        /// </summary>
        async void DisconnectACS_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            if (talvora is null || acsSettings is null)
            {
                return;
            }

            string talvoraName = talvora.Name;
            string message = $"{GetString(Resource.String.confirm_remove_acs, talvoraName)}\n\n" +
                $"{GetString(Resource.String.remove_acs, talvoraName, acsSettings.Name)}";
            if (!await DialogBuilder.ShowOkayCancelDialog(Context, Resource.String.confirm, message))
            {
                return;
            }

            await ActivityHelper.RunOnBackgroundWithDialog(Context,
                acsSettings.Disconnect(), Resource.String.disconnecting_aCS);

            await UpdateUI(acsSettings);


            DialogBuilder.Create(Context)
                .SetTitle(Resource.String.done)
                .SetMessage(GetString(Resource.String.removed_acs, talvoraName))
                .SetPositiveButton(Resource.String.ok, (__s, __e) => { })
                .Show();
        }

        async void SelectACS_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            if (talvora is null || acsSettings is null)
            {
                return;
            }

            string[] acsNames = await ActivityHelper.RunOnBackgroundWithDialog(Context, acsSettings.GetConnectableAcsNamesAsync());

            // The TaskCompletionSource turns the dialog callbacks into an awaitable index: tapping
            // an item yields its position and cancel yields -1. TrySetResult lets a later callback
            // pass without throwing once a result is set.
            TaskCompletionSource<int> tcs = new TaskCompletionSource<int>();
            DialogBuilder.Create(Context)
                .SetTitle(Resource.String.select_lan)
                .SetItems(acsNames, (_s, _e) => tcs.TrySetResult(_e.Which))
                .SetNegativeButton(Resource.String.cancel, (_s, _e) => tcs.TrySetResult(-1))
                .Show();
            var selectedIndex = await tcs.Task;

            if (selectedIndex == -1)
            {
                return;
            }

            string acsName = acsNames[selectedIndex];
            // The chosen name is resolved to an endpoint through the current browser; a null
            // result stops the flow with an error dialog naming the unit.
            var endPoint = await ActivityHelper.RunOnBackgroundWithDialog(Context, TalvoraBrowser.ResolveAutomaticallyAsync(TalvoraBrowser.Current, acsName));
            if (endPoint is null)
            {
                DialogBuilder.Create(Context)
                    .SetTitle(Resource.String.error)
                    .SetMessage(GetString(Resource.String.error_resolution, acsName))
                    .SetPositiveButton(Resource.String.ok, (_s, _e) => { })
                    .Show();

                return;
            }

            // A separate client for the unit, used only for registration and for reading or
            // writing its locale. The link itself is later made by name through
            // acsSettings.Connect.
            var acs = TalvoraFactory.Create(endPoint, false);

            TalvoraBasicInfo talvoraBasicInfo = new TalvoraBasicInfo(this.talvora);
            TalvoraBasicInfo acsBasicInfo = new TalvoraBasicInfo(acs);
            // Runs as one background job: it loads the player's info, registers with the unit
            // using its passcode if not yet registered, and loads the unit's info. It returns
            // (unit encoding, player encoding), which the deconstruction splits into acsLanguage
            // and talvoraLanguage.
            var (acsLanguage, talvoraLanguage) = await ActivityHelper.RunOnBackgroundWithDialog(Context, Task.Run(async () =>
            {
                await talvoraBasicInfo.LoadInformation();
                var passcodeInfo = await RegisterHelper.GetPasscodeAsync(acs);
                if (!passcodeInfo.IsRegistered)
                {
                    await RegisterHelper.RegisterAsync(acs, passcodeInfo.Passcode, passcodeInfo.Passcode);
                }

                await acsBasicInfo.LoadInformation().ConfigureAwait(false);
                return (acsBasicInfo.DefaultEncoding, talvoraBasicInfo.DefaultEncoding);
            }));

            // Equal encodings skip the language dialog. A false result from SyncLanguageAsync,
            // meaning the user cancelled, aborts before the change confirmation.
            if (talvoraLanguage != acsLanguage)
            {
                if (!await SyncLanguageAsync(talvoraBasicInfo, acsBasicInfo, acsLanguage, talvoraLanguage))
                {
                    return;
                }
            }

            string confirmMessage = $"{GetString(Resource.String.warn_change_player, talvora.Name)}\n\n" +
                $"{GetString(Resource.String.toast_restart_aCS, talvora.Name)}";

            if (!await DialogBuilder.ShowOkayCancelDialog(Context, Resource.String.confirm,
                confirmMessage))
            {
                return;
            }

            // Connects by the chosen name, not by the endpoint resolved above.
            bool isSuccess = await ActivityHelper.RunOnBackgroundWithDialog(Context,
                acsSettings.Connect(acsName), GetString(Resource.String.connecting_x_to_aCS, acsName));
            if (!isSuccess)
            {
                DialogBuilder.Create(Context)
                    .SetTitle(Resource.String.error)
                    .SetMessage(Resource.String.error_acs_connecting)
                    .SetPositiveButton(Resource.String.ok, (_s, _e) => { })
                    .Show();

                return;
            }

            string message = $"{GetString(Resource.String.talvora_restart_needed, talvora.Name)}\n\n" +
                $"{GetString(Resource.String.warn_restart_manually, talvora.Name)}";

            DialogBuilder.Create(Context)
                .SetTitle(Resource.String.done)
                .SetMessage(message)
                .SetPositiveButton(Resource.String.ok, (_s, _e) => { })
                .Show();

            // Reached only on success; the earlier error and cancel paths return without
            // refreshing the rows.
            await UpdateUI(acsSettings);
        }

        /// <summary>
        /// Returns false only when the user cancels; each of the three item choices returns true,
        /// so the caller goes on to connect.
        /// </summary>
        async Task<bool> SyncLanguageAsync(TalvoraBasicInfo talvoraBasicInfo, TalvoraBasicInfo acsBasicInfo, string acsLanguage, string talvoraLanguage)
        {
            TaskCompletionSource<int> tcs = new TaskCompletionSource<int>();
            var dialog = DialogBuilder.SetItemsBelowMessage(DialogBuilder.Create(Context)
                .SetTitle(Resource.String.alert)
                .SetMessage(GetString(Resource.String.warn_mismatched_mpd_locale, talvoraLanguage, acsLanguage)),
                new string[] {
                    GetString(Resource.String.fetch_locale_from_current_talvora, talvoraLanguage),
                    GetString(Resource.String.fetch_locale_from_acs, acsLanguage),
                    GetString(Resource.String.keep_both_settings)
                }, (_s, _e) => tcs.TrySetResult(_e.Which))
                .SetNegativeButton(Resource.String.cancel, (_s, _e) => tcs.TrySetResult(-1))
                .Show();

            int selectedIndex = await tcs.Task;
            if (selectedIndex == -1)
            {
                return false;
            }

            // Cancel has already returned above, so this dismissal runs only after an item was
            // chosen.
            dialog.Dismiss();

            var languages = TalvoraBasicInfo.Languages;
            string localeLanguage = null;
            if (selectedIndex == 0)
            {
                // Languages is searched by value to find its key. If the player's encoding matches
                // no value, FirstOrDefault yields the default pair, whose Key is null.
                localeLanguage = languages.FirstOrDefault(x => x.Value == talvoraLanguage).Key;
            }
            else if (selectedIndex == 1)
            {
                localeLanguage = languages.FirstOrDefault(x => x.Value == acsLanguage).Key;
            }

            // The third option ("keep both") leaves localeLanguage null, and so does an encoding
            // missing from Languages; both go on without writing any locale.
            if (localeLanguage is null)
            {
                return true;
            }

            // Option 0 writes the player's language to the unit, option 1 the unit's to the player.
            await ActivityHelper.RunOnBackgroundWithDialog(Context, (selectedIndex == 0 ? acsBasicInfo : talvoraBasicInfo).SetLocale(localeLanguage));
            return true;
        }
    }
}

/*
 * A one-item settings page whose clean-scan entry asks the current player to run a clean scan,
 * with a progress dialog shown while it runs.
 */
using AndroidX.Preference;
using Conductor.Util;
using Talvora.Core.Player.DeviceControl;

namespace Conductor.Fragments.Settings.Scanner
{
    /// <summary>The library scan page, pushed by MainSettingsFragment: a clean scan of the player's disks.</summary>
    class SettingsScanner : PreferenceFragmentCompat
    {
        public override void OnCreatePreferences(Android.OS.Bundle savedInstanceState, string rootKey)
        {
            AddPreferencesFromResource(Resource.Xml.settings_scanner);
            // The key must match the preference defined in settings_scanner.
            FindPreference("clean_scan").PreferenceClick += CleanScan_PreferenceClick;
        }

        private async void CleanScan_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            await ActivityHelper.RunOnBackgroundWithDialog(Context, new TalvoraScannerStatus(TalvoraHelper.CurrentTalvora).CleanScanAsync());
            // Shown only after the scan task completes, so the message follows the actual scan.
            await DialogBuilder.ShowOkayDialog(Context, Resource.String.clean_scan, Resource.String.clean_scan_done);
        }
    }
}

/*
 * Shows basic device information and offers rename, language, time zone, restart and power-off
 * actions. OnCreatePreferences looks up the rows from the XML and attaches click handlers. It then
 * loads a TalvoraBasicInfo and fills the summaries from the LAN settings, or else from the Wi-Fi
 * settings. Language selection goes through the ShowLanguagesDialog extension, which turns the
 * chosen list position back into a code and a name. Renaming checks the name, sends it with the
 * phone's current SSID, then disconnects and restarts the device.
 */
using AndroidX.Preference;
using Conductor.UI;
using Conductor.Util;
using System;
using System.Text;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Button = Android.Widget.Button;
using static Conductor.Util.DialogBuilder;
using static Talvora.Core.Player.DeviceControl.TalvoraBasicInfo;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using System.Linq;

namespace Conductor.Fragments.Settings.TalvoraBasic
{
	internal class LanguageAdapter : Android.Widget.ArrayAdapter<string>
	{
		public LanguageAdapter(Android.Content.Context context)
			: base(context, Android.Resource.Layout.SimpleListItem1)
		{
			// List order follows Languages.Values, which ShowLanguagesDialog relies on to map a
			// tapped position back to its entry.
			this.AddAll(Languages.Values);
		}
	}

	internal static class LanguageExtension
	{
		/// <summary>
		/// The task completes with the tapped index. The Cancel handler sets no result, so after a
		/// cancel the task stays pending.
		/// </summary>
		public static async Task<(string code, string language)> ShowLanguagesDialog(this Android.Content.Context context)
		{
			var tcs = new TaskCompletionSource<int>();
			DialogBuilder.Create(context)
				.SetTitle(Resource.String.powerManual_language_title)
				.SetAdapter(new LanguageAdapter(context), (_s, _e) => { tcs.TrySetResult(_e.Which); })
				.SetNegativeButton(Resource.String.general_cancel, (s, ev) => { })
				.Show();

			var index = await tcs.Task;
			// For an index past the end, ElementAtOrDefault returns a default pair, whose Key and
			// Value are then returned.
			var pair = Languages.ElementAtOrDefault(index);

			return (pair.Key, pair.Value);
		}
	}

	internal class SettingsTalvoraBasic : WrapPreferenceFragmentCompat
	{
		private Preference rename;
		/// <summary>
		/// The date/time handler is attached only after LoadInformation, so it sees loaded data.
		/// </summary>
		private Talvora.Core.Player.DeviceControl.TalvoraBasicInfo basicInfo;
		private Preference talvoraName;
		private Preference ipAddress;
		private Preference subnetMask;
		private Preference gateway;
		private Preference dns;
		private Preference macAddress;
		private Preference language;
		private Preference dateTime;
		private Preference restart;
		private Preference turnOff;

		public override async void OnCreatePreferences(Android.OS.Bundle savedInstanceState, string rootKey)
		{
			AddPreferencesFromResource(Resource.Xml.talvoraSetting);
			var talvora = TalvoraHelper.CurrentTalvora;

			// Without a current device the rows keep their XML defaults and no click handlers are
			// attached.
			if (talvora == null)
				return;

			talvoraName = FindPreference("talvora_name");
			ipAddress = FindPreference("ip_address");
			subnetMask = FindPreference("subnet_mask");
			gateway = FindPreference("gateway");
			dns = FindPreference("dns");
			macAddress = FindPreference("mac_address");
			rename = FindPreference("rename");
			rename.PreferenceClick += Rename_PreferenceClick;
			language = FindPreference("language");
			language.PreferenceClick += Language_PreferenceClick;
			dateTime = FindPreference("dateTime");
			restart = FindPreference("restart");
			restart.PreferenceClick += Restart_PreferenceClick;
			turnOff = FindPreference("turn_off");
			turnOff.PreferenceClick += TurnOff_PreferenceClick;

			basicInfo = new Talvora.Core.Player.DeviceControl.TalvoraBasicInfo(talvora);
			await basicInfo.LoadInformation();

			// Starts as an empty instance so the summaries below have an object to read when
			// neither interface is set.
			Talvora.Core.Player.DeviceControl.NetworkInfo network = new Talvora.Core.Player.DeviceControl.NetworkInfo();

			// WIFI 상태일 경우 WIFI 정보를 출력함.
			if (basicInfo.Lan.IsSet())
				network = basicInfo.Lan;
			else if (basicInfo.WiFi.IsSet())
				network = basicInfo.WiFi;

			talvoraName.Summary = talvora.Name;
			ipAddress.Summary = network.IPAddress;
			subnetMask.Summary = network.Netmask;
			gateway.Summary = network.Gateway;
			dns.Summary = $"{network.Nameserver1} {network.Nameserver2}";
			macAddress.Summary = network.MACAddress;
			language.Summary = basicInfo.DefaultEncoding;
			// The format uses a 12-hour clock with AM/PM and no zero padding on month or day.
			dateTime.Summary = $"{basicInfo.TimeZone}, {basicInfo.Time:yyyy-M-d h:mm tt}";
			dateTime.PreferenceClick += DateTime_PreferenceClick;
		}

		private async void TurnOff_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
		{
			await basicInfo.TurnOff();
		}

		private async void Restart_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
		{
			await basicInfo.Restart();
		}

		private void DateTime_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
		{
			var builder = new StringBuilder();
			builder.AppendLine(GetString(Resource.String.powerManual_dateTime_description_message));
			builder.AppendLine();
			builder.AppendLine($"Talvora : {basicInfo.Time:yyyy-M-d h:mm tt}");
			builder.AppendLine($"Device : {DateTime.Now:yyyy-M-d h:mm tt}");

			DialogBuilder.Create(Context)
				.SetTitle(Resource.String.powerManual_date_title)
				.SetMessage(builder.ToString())
				.SetCancelable(true)
				.SetPositiveButton(Resource.String.powerManual_preference_changeTimezone, OnChangedButtonClicked)
				.SetNegativeButton(Resource.String.general_cancel, (s, ev) => { })
				.Show();
		}

		private async void OnChangedButtonClicked(object sender, Android.Content.DialogClickEventArgs e)
		{
			await ActivityHelper.RunOnBackgroundWithDialog(Context, Task.Run(async () =>
				{
					// The zzz part appends the local UTC offset, for example +09:00, and the
					// string is sent with the local time zone id. Reloading afterwards refreshes
					// TimeZone and Time for the summary.
					var time = DateTime.Now.ToString("yyyy-MM-dd H:mm:ss zzz");
					await basicInfo.SetTimeZone(time, TimeZoneInfo.Local.Id);
					await basicInfo.LoadInformation();
				}));

			dateTime.Summary = $"{basicInfo.TimeZone}, {basicInfo.Time:yyyy-M-d h:mm tt}";
		}

		private async void Language_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
		{
			var (code, languageName) = await LanguageExtension.ShowLanguagesDialog(Context);
			// The summary shows the picked name before the device call runs.
			language.Summary = languageName;

			await ActivityHelper.RunOnBackgroundWithDialog(Context, Task.Run(async () =>
				{
					await basicInfo.SetLocale(code);
					// A clean scan of the current device follows the locale change in the same
					// background task.
					await new Talvora.Core.Player.DeviceControl.TalvoraScannerStatus(TalvoraHelper.CurrentTalvora).CleanScanAsync();
				}));
		}

		private void Rename_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
		{
			var builder = Create(Context);

			// The field accepts at most 15 characters, which matches the limit of under 16 checked
			// in RenameTalvora.
			var (layout, editText, textInput) = CreateEditor(Context, 15, "", Android.Text.InputTypes.ClassText);

			builder
				.SetTitle(Resource.String.powerManual_preference_rename)
				.SetMessage(Resource.String.powerManual_rename_description_message)
				.SetView(layout)
				.SetCancelable(false)
				.SetPositiveButton(Resource.String.powerManual_preference_rename, (_s, _e) =>
				{
					var name = editText.Text;
					RenameTalvora(name);
				})
				.SetNegativeButton(Resource.String.general_cancel, (_s, _e) =>
				{

				})
				.Show();
		}

		private async void RenameTalvora(string newName)
		{
			// Allows only ASCII letters, digits and hyphens.
			if (!Regex.IsMatch(newName, "^[0-9a-zA-Z-]+$"))
			{
				// The + in the pattern also rejects an empty name, which ends up in this error.
				DialogBuilder.Create(Context)
					.SetTitle(Resource.String.general_error)
					.SetMessage(Resource.String.error_bad_appname)
					.SetPositiveButton(Resource.String.general_close, (s, ev) => { })
					.Show();
				return;
			}

			// A 16-character name is rejected here; 15 characters pass.
			if (newName.Length >= 16)
			{
				DialogBuilder.Create(Context)
					.SetTitle(Resource.String.general_error)
					.SetMessage(Resource.String.error_appname_limits)
					.SetPositiveButton(Resource.String.general_close, (s, ev) => { })
					.Show();
				return;
			}

			// The rename is sent with the SSID the phone is currently on. The app then disconnects
			// before asking the device to restart.
			var ssid = DeviceUtility.GetSSID(Context);
			await basicInfo.Rename(ssid, newName);
			await TalvoraHelper.DisconnectAsync();
			await basicInfo.Restart();
		}
	}
}

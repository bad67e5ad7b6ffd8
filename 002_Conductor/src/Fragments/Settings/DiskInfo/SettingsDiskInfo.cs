/*
 * Shows storage details of the current device as a preference screen and lets the user format a
 * drive or copy USB contents to internal storage. OnCreatePreferences creates a TalvoraStorageInfo
 * and awaits InitDiskInformations, which loads the data under a progress dialog and builds one
 * category per drive plus a USB category. It then starts a timer that calls
 * UpdateDiskInformations. Each refresh reloads the data and rewrites the existing rows, found by
 * their indexed keys, on the main handler. OnDestroyView cancels the timer.
 */
using AndroidX.Preference;
using Talvora.Core.Player.DeviceControl;
using Conductor.UI;
using Conductor.Util;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using Color = Android.Graphics.Color;
using static Talvora.Core.Player.DeviceControl.DeviceControlBase;
using static Talvora.Core.Player.DeviceControl.TalvoraStorageInfo;
using static Conductor.Util.DialogBuilder;

namespace Conductor.Fragments.Settings.DiskInfo
{
	public class SettingsDiskInfo : PreferenceFragmentCompat
	{
		/// <summary>
		/// Stays null when there is no current device; in that case no rows and no timer are
		/// created.
		/// </summary>
		private TalvoraStorageInfo diskInfo;
		/// <summary>
		/// Null until the first load has finished with the page still added.
		/// </summary>
		private Timer timer;

		public override async void OnCreatePreferences(Android.OS.Bundle savedInstanceState, string rootKey)
		{
			AddPreferencesFromResource(Resource.Xml.diskInformations);
			var talvora = TalvoraHelper.CurrentTalvora;

			if (talvora == null)
				return;

			diskInfo = new TalvoraStorageInfo(talvora);
			await InitDiskInformations();

			// The page may have been left while the first load ran; then no timer is started.
			if (!IsAdded)
				return;

			timer = new Timer(1000, () =>
			{
				UpdateDiskInformations();
			});
			timer.Start();
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
			// The null-conditional covers the cases where no timer was ever started.
			timer?.Cancel();
		}

		private async Task InitDiskInformations()
		{
			if (diskInfo == null)
				return;

			// Rows are built only after the load completes, from the HDDs list that the load
			// filled.
			await ActivityHelper.RunOnBackgroundWithDialog(Context, diskInfo.LoadInformation());
			var screen = PreferenceScreen;
			var context = screen.Context;

			// The index is appended to every key so the refresh can find each drive's rows again;
			// it relies on the drive list keeping the same order between loads.
			int raidIndex = 0;
			foreach (var hdd in diskInfo.HDDs)
			{
				var raidGroup = new PreferenceCategory(context) { Title = hdd.Name };
				screen.AddPreference(raidGroup);

				// status
				var status = new Preference(context) { Key = "hdd_status" + raidIndex, Summary = hdd.Status };
				status.SetTitle(Resource.String.powerControlStatus_title_status);
				raidGroup.AddPreference(status);

				// used space
				var usedSpace = new Preference(context) { Key = "hdd_space_used" + raidIndex, Summary = CreateSummaryFromBytes(hdd.UsedSpace) };
				usedSpace.SetTitle(Resource.String.powerControlStatus_title_space_used);
				raidGroup.AddPreference(usedSpace);

				// free space
				var freeSpace = new Preference(context) { Key = "hdd_space_free" + raidIndex, Summary = CreateSummaryFromBytes(hdd.FreeSpace) };
				freeSpace.SetTitle(Resource.String.powerControlStatus_title_space_free);
				raidGroup.AddPreference(freeSpace);

				// reserved space
				var reservedSpace = new Preference(context) { Key = "hdd_space_reserved" + raidIndex, Summary = CreateSummaryFromBytes(hdd.ReservedSpace) };
				reservedSpace.SetTitle(Resource.String.powerControlStatus_title_space_reserved);
				raidGroup.AddPreference(reservedSpace);

				// total space
				var totalSpace = new Preference(context) { Key = "hdd_space_total" + raidIndex, Summary = CreateSummaryFromBytes(hdd.TotalSpace) };
				totalSpace.SetTitle(Resource.String.powerControlStatus_title_space_total);
				raidGroup.AddPreference(totalSpace);

				// format
				var format = new MyPreference(context, Color.Red) { Key = "hdd_format" + raidIndex, Drive = hdd, Visible = hdd.Format.Available };
				format.SetTitle(Resource.String.powerControlStatusFormat_title);
				format.PreferenceClick += Format_PreferenceClick;
				raidGroup.AddPreference(format);

				raidIndex++;
			}

			// usb status
			var usbCategory = new PreferenceCategory(context) { Title = "USB" };
			screen.AddPreference(usbCategory);

			var usbStatus = new Preference(context) { Key = "usb_status" };
			usbStatus.SetTitle(Resource.String.powerControlStatus_title_status);
			usbStatus.SetSummary(GetMessageFromStatus());
			usbCategory.AddPreference(usbStatus);

			// usb copy
			var usbCopy = new Preference(context) { Key = "usb_copy", Enabled = diskInfo.USBStatus != USBStorageStatus.NoUSB };
			usbCopy.SetTitle(Resource.String.powerControlStatusUSBCopy_title);
			usbCopy.PreferenceClick += CopyTo_PreferenceClick;
			usbCategory.AddPreference(usbCopy);
		}

		private async Task UpdateDiskInformations()
		{
			if (diskInfo == null)
				return;

			// ConfigureAwait(false) lets the continuation run off the UI thread, which is why the
			// preference updates below are posted to the main handler.
			await diskInfo.LoadInformation().ConfigureAwait(false);

			MainActivity.MainHandler.Post(() =>
			{
				var hdds = diskInfo.HDDs;

				if (hdds == null)
					return;

				// Keys are rebuilt with the same running index used when the screen was built, so
				// drive i updates the rows created for drive i.
				int i = 0;
				foreach (var hdd in hdds)
				{
					// A drive added after the page was built has no rows to refresh.
					if (FindPreference("hdd_status" + i) == null)
						break;

					FindPreference("hdd_status" + i).Summary = hdd.Status;
					FindPreference("hdd_space_used" + i).Summary = CreateSummaryFromBytes(hdd.UsedSpace);
					FindPreference("hdd_space_free" + i).Summary = CreateSummaryFromBytes(hdd.FreeSpace);
					FindPreference("hdd_space_total" + i).Summary = CreateSummaryFromBytes(hdd.TotalSpace);
					FindPreference("hdd_format" + i).Visible = hdd.Format.Available;
					i++;
				}

				FindPreference("usb_status").SetSummary(GetMessageFromStatus());
				FindPreference("usb_copy").Enabled = diskInfo.USBStatus != USBStorageStatus.NoUSB;
			});
		}

		/// <summary>
		/// Maps the USB status to a string resource id for SetSummary. A status outside the four
		/// listed cases returns 0.
		/// </summary>
		private int GetMessageFromStatus()
		{
			var message = 0;
			switch (diskInfo.USBStatus)
			{
				case USBStorageStatus.NoUSB:
					message = Resource.String.powerControlStatus_detail_noUSB;
					break;
				case USBStorageStatus.RaidInUSE:
					message = Resource.String.powerControlStatus_detail_RAIDInUse;
					break;
				case USBStorageStatus.UnableToRead:
					message = Resource.String.powerControlStatus_detail_usb_read_error;
					break;
				case USBStorageStatus.Available:
					message = Resource.String.powerControlStatus_detail_usb;
					break;
			}
			return message;
		}

		/// <summary>
		/// Asks for a typed confirmation, then starts a format of the drive bound to the clicked
		/// row. The buttons answer through a TaskCompletionSource so the handler can await the
		/// user's choice.
		/// </summary>
		private async void Format_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
		{
			var tcs = new TaskCompletionSource<bool>();
			var (layout, editText, textInput) = CreateEditor(Context, 0, "", Android.Text.InputTypes.ClassText);

			var alert = Create(Context)
				.SetTitle(Resource.String.powerControlStorage_formatTitle)
				.SetMessage(Resource.String.powerControlStorage_description)
				.SetView(layout)
				.SetCancelable(false)
				.SetPositiveButton(Resource.String.general_yes, (_s, _e) =>
				{
					tcs.TrySetResult(true);
				})
				.SetNegativeButton(Resource.String.general_cancel, (_s, _e) =>
				{
					tcs.TrySetResult(false);
				})
				.Create();

			alert.Show();

			// The positive button exists only after Show, so it is disabled here. It is re-enabled
			// only while the text equals exactly "delete", case-sensitive.
			var button = alert.GetButton((int)Android.Content.DialogButtonType.Positive);
			button.Enabled = false;
			editText.TextChanged += (_s, _e) =>
			{
				var text = new string(_e.Text.ToArray());
				button.Enabled = text == "delete";
			};

			var result = await tcs.Task;

			if (!result)
				return;

			// The cast holds because only the format rows, all MyPreference, subscribe to this
			// handler. The local diskInfo is the drive; this.diskInfo is the storage object that
			// formats it.
			var diskInfo = ((MyPreference)e.Preference).Drive;
			await ActivityHelper.RunOnBackgroundWithDialog(Context, this.diskInfo.StartFormat(diskInfo));
			// The notice follows the awaited start call, so it appears only if starting the format
			// did not throw.
			await DialogBuilder.ShowOkayDialog(Context, Resource.String.powerControlStorage_formatStartedTitle, Resource.String.powerControlStorage_description_format_started);
		}

		private async void CopyTo_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
		{
			if (diskInfo == null)
				return;

			await diskInfo.CopyAllUSBToInternalStorage();
		}

		/// <summary>
		/// Pairs the converter's short form with the exact count, grouped by the current culture.
		/// For 1536 bytes under en-US, the second part reads (1,536 bytes).
		/// </summary>
		private string CreateSummaryFromBytes(long bytes)
		{
			var humanReadable = Talvora.Core.Utility.ByteConverter.ToSize(bytes);
			return $"{humanReadable} ({bytes.ToString("N0")} bytes)";
		}
	}

	/// <summary>
	/// A preference that carries a drive and draws its title in a fixed colour, applied each time
	/// the row is bound.
	/// </summary>
	internal class MyPreference : Preference
	{
		public Talvora.Core.Player.DeviceControl.DiskInfo Drive { get; set; }

		private readonly Color _color;

		public MyPreference(Android.Content.Context context, Color color) : base(context)
		{
			_color = color;
		}

		public override void OnBindViewHolder(PreferenceViewHolder holder)
		{
			base.OnBindViewHolder(holder);
			var v = (Android.Widget.TextView)holder.FindViewById(Android.Resource.Id.Title);
			v.SetTextColor(_color);
		}
	}
}

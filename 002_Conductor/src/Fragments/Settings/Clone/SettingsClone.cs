/*
 * Lets the user pick a source and a target device from a discovery list and then copy one onto the
 * other. Tapping either container opens ShowCloneableTalvora, whose selection handler creates the
 * ITalvora instance and writes its name and IPv4 address into the matching text views.
 * StartClone_Click checks those text views and asks for confirmation. It then registers both
 * devices and runs the clone under a progress dialog. The sourceTalvora and targetTalvora fields
 * are the state shared between the picker and the start button.
 */
using Talvora.Core.Player;
using Conductor.UI;
using System;
using Xamarin.Essentials;
using Talvora.Core.Player.DeviceControl;
using Conductor.Util;

namespace Conductor.Fragments.Settings.Clone
{
	internal class SettingsClone : AndroidX.Fragment.App.Fragment
	{
		private Android.Views.ViewGroup sourceContainer;
		private Android.Widget.TextView sourceName;
		private Android.Widget.TextView sourceIP;

		private Android.Views.ViewGroup targetContainer;
		private Android.Widget.TextView targetName;
		private Android.Widget.TextView targetIP;

		private Android.Widget.TextView startClone;

		/// <summary>
		/// Set only by the picker's selection handler; StartClone_Click reads them after the
		/// confirmation is accepted.
		/// </summary>
		private ITalvora sourceTalvora;
		private ITalvora targetTalvora;

		public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.settings_clone, null);
		}

		public override void OnViewCreated(Android.Views.View view, Android.OS.Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
			sourceContainer = view.FindViewById<Android.Views.ViewGroup>(Resource.Id.settings_clone_source);
			sourceContainer.Click += SourceContainer_Click;
			sourceName = view.FindViewById<Android.Widget.TextView>(Resource.Id.settings_clone_source_name);
			sourceIP = view.FindViewById<Android.Widget.TextView>(Resource.Id.settings_clone_source_ip);

			targetContainer = view.FindViewById<Android.Views.ViewGroup>(Resource.Id.settings_clone_target);
			targetContainer.Click += TargetContainer_Click;
			targetName = view.FindViewById<Android.Widget.TextView>(Resource.Id.settings_clone_target_name);
			targetIP = view.FindViewById<Android.Widget.TextView>(Resource.Id.settings_clone_target_ip);

			startClone = view.FindViewById<Android.Widget.TextView>(Resource.Id.settings_clone_start);
			startClone.Click += StartClone_Click;
		}

		private void SourceContainer_Click(object sender, EventArgs e)
		{
			ShowCloneableTalvora(true);
		}

		private void TargetContainer_Click(object sender, EventArgs e)
		{
			ShowCloneableTalvora(false);
		}

		private void StartClone_Click(object sender, EventArgs e)
		{
			// The checks work on the displayed text, not on the fields. The picker fills the text
			// in the same step that sets the ITalvora field, so non-empty text is taken to mean a
			// device was chosen.
			var sName = sourceName.Text;
			var sIp = sourceIP.Text;

			var tName = targetName.Text;
			var tIp = targetIP.Text;

			if (string.IsNullOrEmpty(sName) || string.IsNullOrEmpty(sIp))
			{
				DialogBuilder.Create(Context)
					.SetTitle(Resource.String.general_error)
					.SetMessage("Please select source talvora")
					.SetNegativeButton(Resource.String.general_close, (s, ev) =>
					{
						return;
					})
					.Show();
				return;
			}

			if (string.IsNullOrEmpty(tName) || string.IsNullOrEmpty(tIp))
			{
				DialogBuilder.Create(Context)
					.SetTitle(Resource.String.general_error)
					.SetMessage("Please select target talvora")
					.SetNegativeButton(Resource.String.general_close, (s, ev) =>
					{
						return;
					})
					.Show();
				return;
			}

			// Name and IP must both match to count as the same device, so two entries with equal
			// IP but different names pass this check.
			if (sName == tName && sIp == tIp)
			{
				DialogBuilder.Create(Context)
					.SetTitle(Resource.String.general_error)
					.SetMessage("Cannot clone same talvoras.")
					.SetNegativeButton(Resource.String.general_close, (s, ev) =>
					{
						return;
					})
					.Show();
				return;
			}

			// The confirm text receives sName once and tName twice as format arguments.
			DialogBuilder.Create(Context)
				.SetTitle(Resource.String.general_confirm)
				.SetMessage(GetString(Resource.String.talvoraFileSystemClone_confirm, sName, tName, tName))
				.SetPositiveButton(Resource.String.general_yes, async (s, ev) =>
				{
					// The source is registered before the target. Any result other than Success on
					// either one ends the handler here without cloning.
					if (await TalvoraHelper.RegisterWithUIAsync(sourceTalvora, Context) != ConnectionState.Success)
						return;

					if (await TalvoraHelper.RegisterWithUIAsync(targetTalvora, Context) != ConnectionState.Success)
						return;

					// The clone is built only from the two ConnectionInfo values, once both
					// registrations succeeded.
					var talvoraClone = new TalvoraClone(sourceTalvora.ConnectionInfo, targetTalvora.ConnectionInfo);
					await ActivityHelper.RunOnBackgroundWithDialog(Context, talvoraClone.CloneAsync());
				})
				.SetNegativeButton(Resource.String.general_cancel, (s, ev) =>
				{
					return;
				})
				.Show();
		}

		/// <summary>
		/// Each call builds a fresh adapter with its own handlers, so the captured source flag
		/// decides which field and text views a selection fills. Both callers leave title empty.
		/// </summary>
		public void ShowCloneableTalvora(bool source, string title = "")
		{
			var adapter = new Adapters.TalvoraEndPointAdapter(Activity);
			adapter.TalvoraSelected += (sender, endPoint) =>
			{
				if (source)
				{
					sourceTalvora = Talvora.Core.TalvoraFactory.Create(endPoint, false);
					sourceName.Text = sourceTalvora.Name;
					sourceIP.Text = sourceTalvora.ConnectionInfo.IPV4Address;
				}
				else
				{
					targetTalvora = Talvora.Core.TalvoraFactory.Create(endPoint, false);
					targetName.Text = targetTalvora.Name;
					targetIP.Text = targetTalvora.ConnectionInfo.IPV4Address;
				}
			};
			adapter.ResolveFailed += (sender, talvoraName) =>
			{
				DialogBuilder.Create(Context)
					.SetTitle(Resource.String.general_error)
					.SetMessage(GetString(Resource.String.mainNav_talvoraOffline, talvoraName))
					.SetNegativeButton(Resource.String.general_close, (s, e) =>
					{
						return;
					})
					.Show();
			};

			// The dialog cannot be dismissed by tapping outside it, which leaves Cancel as the
			// path that stops discovery.
			DialogBuilder.Create(Context)
				.SetTitle(title)
				.SetAdapter(adapter, adapter.OnDialogClick)
				.SetCancelable(false)
				.SetNegativeButton(Resource.String.general_cancel, (sender, e) =>
				{
					adapter.StopDiscovery();
				})
				.Show();
			// Discovery starts only after the dialog is already on screen.
			adapter.StartDiscovery();
		}
	}
}

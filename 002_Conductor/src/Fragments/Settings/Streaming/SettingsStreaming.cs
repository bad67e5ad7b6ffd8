/*
 * Shows one row per streaming service saying whether it is logged in, and logs in or out on a tap.
 * The summaries are refreshed when the page is created and after each login or logout done here.
 * They are also refreshed whenever ServiceManager.it reports a status change, which the page
 * listens for from OnCreatePreferences until OnDestroy.
 */
using System;
using System.Linq;
using Android.OS;
using Android.Widget;
using AndroidX.Preference;
using Conductor.Util;
using Talvora.Core;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Data.Services;

namespace Conductor.Fragments.Settings.Streaming
{
    /// <summary>
    /// The streaming services page: one row per service (its key is the ContentType's name). A tap
    /// on a service logged out asks for its account and password; on one logged in, asks to log out.
    /// </summary>
    class SettingsStreaming : PreferenceFragmentCompat
    {
        static readonly ContentType[] services = { ContentType.Qobuz, ContentType.Tidal };

        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            AddPreferencesFromResource(Resource.Xml.settings_streaming);
            foreach (var service in services)
            {
                // Each preference key must be the service's ContentType name, because the click
                // handler parses the key back with Enum.Parse, which throws on an unknown name.
                FindPreference(service.ToString()).PreferenceClick += Service_PreferenceClick;
            }
            ServiceManager.it.ServiceLoginStatusChanged += ServiceManager_ServiceLoginStatusChanged;
            UpdateSummaries();
        }

        public override void OnDestroy()
        {
            // Unsubscribes so the shared ServiceManager.it stops calling into a destroyed page.
            ServiceManager.it.ServiceLoginStatusChanged -= ServiceManager_ServiceLoginStatusChanged;
            base.OnDestroy();
        }

        void ServiceManager_ServiceLoginStatusChanged(IStreamingService service)
        {
            // The summaries are set on the UI thread; with no Activity, the page is detached and
            // the update is skipped.
            Activity?.RunOnUiThread(UpdateSummaries);
        }

        void UpdateSummaries()
        {
            var loggedIn = ServiceManager.it.LoggedInServices().Select(s => s.ServiceType).ToList();
            foreach (var service in services)
            {
                // The null check skips a service whose row is missing from the XML.
                FindPreference(service.ToString())?.SetSummary(loggedIn.Contains(service) ? Resource.String.streaming_logged_in : Resource.String.streaming_logged_out);
            }
        }

        async void Service_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            var service = Enum.Parse<ContentType>(e.Preference.Key);
            if (ServiceManager.it.LoggedInServices().Any(s => s.ServiceType == service))
            {
                if (await DialogBuilder.ShowOkayCancelDialog(Context, Resource.String.streaming_logout, GetString(Resource.String.confirm_streaming_logout, service.GetName())))
                {
                    await ActivityHelper.RunOnBackgroundWithDialog(Context, ServiceManager.it.LogoutAsync(service));
                    UpdateSummaries();
                }
                return;
            }

            // Inflated without a parent because it becomes the dialog's content view.
            var layout = Android.Views.LayoutInflater.From(Context).Inflate(Resource.Layout.settings_streaming_login, null, false);
            var account = layout.FindViewById<EditText>(Resource.Id.streaming_account);
            var password = layout.FindViewById<EditText>(Resource.Id.streaming_password);
            if (!await DialogBuilder.ShowOkayCancelDialog(DialogBuilder.Create(Context).SetTitle(service.GetName()).SetView(layout)))
            {
                return;
            }
            // LoginAsync's result decides success; on false, an error dialog is shown and the
            // summaries stay as they were.
            if (!await ActivityHelper.RunOnBackgroundWithDialog(Context, ServiceManager.it.LoginAsync(service, account.Text, password.Text)))
            {
                await DialogBuilder.ShowOkayDialog(Context, Resource.String.error, Resource.String.error_streaming_login);
                return;
            }
            UpdateSummaries();
        }
    }
}

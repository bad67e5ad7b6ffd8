/*
 * Shows the shared folders of one server. The server name comes from the intent extra under
 * ServerName, the folders load in the background under a progress dialog, and the adapter,
 * attached while empty, is refreshed once they arrive.
 */
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Talvora.Core.Player.DeviceControl;
using Conductor.Adapters;

namespace Conductor.Fragments.Settings.NAS
{
    /// <summary>The folders shared by the network storage server named in the intent, as the player reads them.</summary>
    [Activity(Label = "Shared folders")]
    class SettingsNASSharedFolders : AppCompatActivity
    {
        /// <summary>
        /// The extra key that SettingsNASList writes the server's name under.
        /// </summary>
        public const string ServerName = "ServerName";

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Reuses the server list's layout and its recycler view.
            SetContentView(Resource.Layout.settings_nas_list);

            var adapter = new SharedFolderAdapter();
            var recyclerView = FindViewById<RecyclerView>(Resource.Id.settings_nas_recycler);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this));
            recyclerView.SetAdapter(adapter);

            var nasList = new TalvoraNASList(TalvoraHelper.CurrentTalvora);
            adapter.Folders = await this.RunOnBackgroundWithDialog(nasList.LoadSharedFolders(Intent.GetStringExtra(ServerName)));
            adapter.NotifyDataSetChanged();
        }
    }
}

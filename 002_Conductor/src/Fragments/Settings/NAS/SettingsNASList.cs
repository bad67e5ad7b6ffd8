/*
 * Lists the current player's network storage servers and lets the user open or remove one.
 * OnCreate attaches an empty adapter first, loads the servers in the background under a progress
 * dialog, and then hands them to the adapter. Both click handlers look up nasList.Servers by the
 * row position the adapter reports.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Talvora.Core.Player.DeviceControl;
using Conductor.Adapters;
using Conductor.Util;

namespace Conductor.Fragments.Settings.NAS
{
    /// <summary>
    /// The network storage page, started by MainSettingsFragment: the player's servers; a tap on
    /// one shows its shared folders, its remove image removes it from the player after asking.
    /// </summary>
    [Activity(Label = "Network storage")]
    class SettingsNASList : AppCompatActivity
    {
        private TalvoraNASList nasList;
        private NASServerAdapter adapter;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.settings_nas_list);

            adapter = new NASServerAdapter();
            adapter.ItemClick += Adapter_ItemClick;
            adapter.RemoveClick += Adapter_RemoveClick;
            var recyclerView = FindViewById<RecyclerView>(Resource.Id.settings_nas_recycler);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this));
            recyclerView.SetAdapter(adapter);

            nasList = new TalvoraNASList(TalvoraHelper.CurrentTalvora);
            // Until this finishes, the list is attached but empty.
            await this.RunOnBackgroundWithDialog(nasList.LoadServers());
            adapter.Servers = nasList.Servers;
            adapter.NotifyDataSetChanged();
        }

        private void Adapter_ItemClick(object sender, ClickEventArgs e)
        {
            var intent = new Intent(this, typeof(SettingsNASSharedFolders));
            // The server is passed by name, under the key that SettingsNASSharedFolders reads.
            intent.PutExtra(SettingsNASSharedFolders.ServerName, nasList.Servers[e.Position].Name);
            StartActivity(intent);
        }

        private async void Adapter_RemoveClick(object sender, ClickEventArgs e)
        {
            var server = nasList.Servers[e.Position];
            var message = GetString(Resource.String.nas_remove_message, TalvoraHelper.CurrentTalvora.Name, server.Name);
            // Cancelling leaves both the player and the list unchanged.
            if (!await DialogBuilder.ShowOkayCancelDialog(this, Resource.String.nas_remove_title, message))
            {
                return;
            }

            // The server is removed on the player first, and the row goes only after that
            // finishes; NotifyItemRemoved lets the list animate that one row out instead of
            // redrawing every row.
            await this.RunOnBackgroundWithDialog(nasList.RemoveServer(server));
            nasList.Servers.Remove(server);
            adapter.NotifyItemRemoved(e.Position);
        }
    }
}

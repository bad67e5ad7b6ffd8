/*
 * Shows the copy server's task list and keeps it current. OnCreate builds the list over the
 * CopyClient's own Tasks collection, then starts the copy server and queues any requested copies
 * behind a progress dialog, and only then starts a one-second timer. Each tick asks the client to
 * refresh progress and redraws on the UI thread. The client is the one state shared by the
 * adapter, the start-up task and the timer, and the timer is cancelled in OnDestroy.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Talvora.Core.Utility.SmartCopier;
using Conductor.Adapters;
using Conductor.UI;

namespace Conductor.Activities
{
    /// <summary>
    /// The copy tasks of the player's copy server and their progress, read again every second.
    /// Started with "Source" (full paths on the player) and "Target" (a folder on the player), it
    /// first queues those copies.
    /// </summary>
    [Activity(Label = "CopyStatusActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class CopyStatusActivity : TalvoraBaseActivity
    {
        private CopyClient _copyClient;
        private CopyTaskAdapter _adapter;
        private TextView _empty;
        private Timer _timer;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_copy_status);

            FindViewById<ImageView>(Resource.Id.close).Click += (s, e) => Finish();
            _empty = FindViewById<TextView>(Resource.Id.copy_status_empty);

            _copyClient = new CopyClient(TalvoraHelper.CurrentTalvora);
            // The adapter reads the same Tasks collection the client updates, so
            // NotifyDataSetChanged is enough to show new progress without handing it a new list.
            _adapter = new CopyTaskAdapter(_copyClient.Tasks, _copyClient, this);

            var recyclerView = FindViewById<RecyclerView>(Resource.Id.copy_task_recycler);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this));
            recyclerView.SetAdapter(_adapter);

            TalvoraHelper.TalvoraDisconnected += OnTalvoraDisconnected;

            var sources = Intent.GetStringArrayListExtra("Source");
            var target = Intent.GetStringExtra("Target");

            // The server is started before any copy is queued, in one background task. With no
            // Source extra, or an empty one, only the server is started.
            await this.RunOnBackgroundWithDialog(Task.Run(async () =>
            {
                await _copyClient.StartCopyServer();
                if (sources != null && sources.Count > 0)
                {
                    await _copyClient.StartCopy(sources, target);
                }
            }));
            UpdateUI();

            // The timer is created only after start-up has been awaited, so no tick runs before
            // StartCopyServer has finished.
            _timer = new Timer(1000, OnTimer);
            _timer.Start();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The timer can be null because OnDestroy can come while OnCreate is still awaiting
            // start-up and has not yet reached the timer.
            _timer?.Cancel();
            TalvoraHelper.TalvoraDisconnected -= OnTalvoraDisconnected;
        }

        private async void OnTimer()
        {
            await _copyClient.UpdateProgress();
            RunOnUiThread(UpdateUI);
        }

        private void UpdateUI()
        {
            // A tick can land after Finish, and then the views of the finishing activity are left
            // alone.
            if (IsFinishing)
            {
                return;
            }
            _empty.Visibility = _copyClient.Tasks.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
            _adapter.NotifyDataSetChanged();
        }
    }
}

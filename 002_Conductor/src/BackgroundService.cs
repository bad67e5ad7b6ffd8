/*
 * Runs an unbound Android service that keeps a foreground notification tied to the current
 * Talvora, refreshes it on each song change, and stops itself on disconnect or when the task is
 * removed.
 */
using System;
using System.Threading.Tasks;
using Talvora.Core.Data.Services;
using Talvora.Core.Player;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Conductor.Util;
using static Android.App.ActivityManager;

namespace Conductor {
    [Service]
    public class BackgroundService : Service
    {
        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) {
            // Task.Run keeps notification setup off the calling thread, so the base result returns
            // without waiting for it.
            Task.Run(() => NotificationUtility.StartForeground(this, TalvoraHelper.CurrentTalvora));
            return base.OnStartCommand(intent, flags, startId);
        }
        public override void OnCreate() {
            // These handlers are attached through the type, so they keep this instance referenced
            // until OnDestroy removes them.
            TalvoraHelper.SongChanged += OnCurrentSongChanged;
            TalvoraHelper.TalvoraDisconnected += OnDisconnected;
        }
        public override void OnDestroy() {
            TalvoraHelper.SongChanged -= OnCurrentSongChanged;
            TalvoraHelper.TalvoraDisconnected -= OnDisconnected;
        }
        public override async void OnTaskRemoved(Intent rootIntent) {
            // StopSelf runs only after both logout and disconnect finish, possibly on a pool
            // thread because of ConfigureAwait(false).
            await Task.WhenAll(ServiceManager.it.LogoutAllAsync(), TalvoraHelper.DisconnectAsync()).ConfigureAwait(false);
            base.StopSelf();
        }

        public override IBinder OnBind(Intent intent) {
            // Null means clients cannot bind; the service runs only through start commands.
            return null;
        }

        void OnCurrentSongChanged(object sender, SongChangedEventArgs e) {
            NotificationUtility.Show(this, TalvoraHelper.CurrentTalvora);
        }

        void OnDisconnected(object sender, TalvoraDisconnectedEventArgs e) {
            base.StopSelf();
        }
    }
}

using Android.App;
using Android.Content;
using Talvora.Core.Player;

namespace Conductor.Util
{
    /// <summary>The now-playing notification, kept by the background service.</summary>
    public static class NotificationUtility
    {
        private const int NotificationId = 1;
        private const string ChannelId = "now_playing";

        /// <summary>Posts the notification and makes the service a foreground one with it.</summary>
        public static void StartForeground(Service service, ITalvora talvora)
        {
            CreateChannel(service);
            service.StartForeground(NotificationId, Build(service, talvora));
        }

        /// <summary>Shows the player's current song in the notification.</summary>
        public static void Show(Context context, ITalvora talvora)
        {
            var manager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            manager.Notify(NotificationId, Build(context, talvora));
        }

        private static void CreateChannel(Context context)
        {
            var manager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            var channel = new NotificationChannel(ChannelId, context.GetString(Resource.String.notification_channel_name), NotificationImportance.Low);
            manager.CreateNotificationChannel(channel);
        }

        /// <summary>The song's title over its artist; the player's name while nothing plays.</summary>
        private static Notification Build(Context context, ITalvora talvora)
        {
            var song = talvora?.Status?.CurrentSong;
            var title = song?.Title ?? context.GetString(Resource.String.songTitleUnavailable);
            var text = song != null ? song.ArtistName ?? context.GetString(Resource.String.unknown_artist) : talvora?.Name;

            return new Notification.Builder(context, ChannelId)
                .SetContentTitle(title)
                .SetContentText(text)
                .SetSmallIcon(Resource.Drawable.ic_play)
                .SetOngoing(true)
                .Build();
        }
    }
}

using System;
using System.Threading.Tasks;
using Android.Content;
using Talvora.Core.Player;

namespace Conductor.Util
{
    /// <summary>The shuffle and repeat buttons: the next state is sent to the player and returned at once; a refusal is shown in a dialog.</summary>
    public static class PlayerControllerExtensions
    {
        /// <summary>The most songs the player plays in random order.</summary>
        private const int ShuffleMax = 2000;

        /// <summary>Turns random play over. Turning it on for a longer queue tells how many songs it takes.</summary>
        public static bool ToggleRandomWithDialog(this IPlayerController controller, Context context)
        {
            var status = TalvoraHelper.CurrentTalvora?.Status;
            var random = !(status?.IsRandom ?? false);
            Send(context, controller.SetRandom(random));
            if (random && status?.PlaylistLength > ShuffleMax)
            {
                DialogBuilder.Create(context)
                    .SetMessage(context.GetString(Resource.String.message_shuffle_max, ShuffleMax))
                    .SetPositiveButton(Resource.String.ok, (s, e) => { })
                    .Show();
            }
            return random;
        }

        /// <summary>Off, then all, then one song, then off again.</summary>
        public static OptionForRepeat NextRepeatModeWithDialog(this IPlayerController controller, Context context)
        {
            var current = TalvoraHelper.CurrentTalvora?.Status?.RepeatMode ?? OptionForRepeat.Off;
            var next = current == OptionForRepeat.Off ? OptionForRepeat.All
                : current == OptionForRepeat.All ? OptionForRepeat.One
                : OptionForRepeat.Off;
            Send(context, controller.SetRepeatMode(next));
            return next;
        }

        private static async void Send(Context context, Task request)
        {
            try
            {
                await request;
            }
            catch (Exception e)
            {
                DialogBuilder.Create(context)
                    .SetTitle(Resource.String.error)
                    .SetMessage(e.Message)
                    .SetPositiveButton(Resource.String.ok, (s, ev) => { })
                    .Show();
            }
        }
    }
}

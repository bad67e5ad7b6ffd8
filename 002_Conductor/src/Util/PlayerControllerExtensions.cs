using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Talvora.Core.Player;

namespace Conductor.Util
{
    /// <summary>
    /// The shuffle and repeat buttons: each press gives the next state at once, for the button to
    /// show, and sends it to the player; a refusal from the player is told in a dialog.
    /// </summary>
    public static class PlayerControllerExtensions
    {
        /// <summary>Off, then All, then One, then Off again.</summary>
        public static OptionForRepeat NextRepeatModeWithDialog(this IPlayerController controller, Context context)
        {
            var mode = TalvoraHelper.CurrentTalvora?.Status?.RepeatMode ?? OptionForRepeat.Off;
            var next = mode switch
            {
                OptionForRepeat.Off => OptionForRepeat.All,
                OptionForRepeat.All => OptionForRepeat.One,
                _ => OptionForRepeat.Off,
            };
            ShowDialogOnFailure(controller.SetRepeatMode(next), context);
            return next;
        }

        public static bool ToggleRandomWithDialog(this IPlayerController controller, Context context)
        {
            var random = !(TalvoraHelper.CurrentTalvora?.Status?.IsRandom ?? false);
            ShowDialogOnFailure(controller.SetRandom(random), context);
            return random;
        }

        private static async void ShowDialogOnFailure(Task task, Context context)
        {
            try
            {
                await task;
            }
            catch (System.Exception ex)
            {
                var activity = context as Activity;
                activity?.RunOnUiThread(() =>
                {
                    if (activity.IsFinishing)
                    {
                        return;
                    }
                    DialogBuilder.Create(activity)
                        .SetTitle(Resource.String.error)
                        .SetMessage(ex.Message)
                        .SetPositiveButton(Resource.String.okay, (s, e) => { })
                        .Show();
                });
            }
        }
    }
}

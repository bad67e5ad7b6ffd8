using AndroidX.AppCompat.App;
using Talvora.Core.Player;

namespace Conductor.Activities
{
    /// <summary>
    /// Base of the screens opened over the main screen, which show the connected player's
    /// content.
    /// </summary>
    public class TalvoraBaseActivity : AppCompatActivity
    {
        /// <summary>
        /// For subclasses to subscribe to TalvoraHelper.TalvoraDisconnected: the screen has
        /// nothing to show without its player, so it closes and the main screen comes back.
        /// </summary>
        protected void OnTalvoraDisconnected(object sender, TalvoraDisconnectedEventArgs e)
        {
            RunOnUiThread(() =>
            {
                if (!IsFinishing)
                {
                    Finish();
                }
            });
        }
    }
}

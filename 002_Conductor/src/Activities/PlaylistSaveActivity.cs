/*
 * Saves the queue under a typed name. OnCreate enables Save only for a non-blank name with a
 * non-empty queue, and loads the player's playlist names in the background. Save_Click checks the
 * trimmed name against those names and asks before adding to an existing list. It then sends every
 * queue entry's path and closes the screen.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Talvora.Core.Player;
using Conductor.Util;

namespace Conductor.Activities
{
    /// <summary>
    /// Saves the songs of the queue, in queue order, as a playlist on the player. A name already
    /// taken adds them to that playlist, once the user agrees.
    /// </summary>
    [Activity(Label = "PlaylistSaveActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class PlaylistSaveActivity : TalvoraBaseActivity
    {
        private IPlayerController _controller;
        private EditText _name;
        private Button _save;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_playlist_save);

            // The controller is taken once, and the summary, the button rule and the save all use
            // it.
            _controller = TalvoraHelper.CurrentTalvora.Controller;

            FindViewById<ImageView>(Resource.Id.close).Click += (s, e) => Finish();
            FindViewById<TextView>(Resource.Id.playlist_save_summary).Text =
                GetString(Resource.String.playlist_save_summary, _controller.Count);

            _name = FindViewById<EditText>(Resource.Id.playlist_name);
            _save = FindViewById<Button>(Resource.Id.playlist_save);
            _save.Enabled = false;
            // The rule is checked again on each keystroke, so a name of only spaces keeps the
            // button off.
            _name.TextChanged += (s, e) => _save.Enabled = !string.IsNullOrWhiteSpace(_name.Text) && _controller.Count > 0;
            _save.Click += Save_Click;

            TalvoraHelper.TalvoraDisconnected += OnTalvoraDisconnected;

            // The names are read now, so a taken name is known when Save is pressed.
            await this.RunOnBackgroundWithDialog(_controller.LoadPlaylistNamesAsync());
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            TalvoraHelper.TalvoraDisconnected -= OnTalvoraDisconnected;
        }

        private async void Save_Click(object sender, EventArgs e)
        {
            // The name is trimmed, so "  Mix " is both checked and saved as "Mix".
            var name = _name.Text.Trim();

            if (_controller.PlaylistNames.Contains(name))
            {
                var message = GetString(Resource.String.playlist_save_exists, name);
                // Cancelling leaves the screen open with the name as typed.
                if (!await DialogBuilder.ShowOkayCancelDialog(this, Resource.String.playlist_save_title, message))
                {
                    return;
                }
            }

            // Paths are taken by index from 0 to Count-1, which keeps queue order.
            var paths = Enumerable.Range(0, _controller.Count).Select(i => _controller[i].ItemPath).ToList();
            await this.RunOnBackgroundWithDialog(_controller.AddToPlaylistAsync(name, paths));
            // This is reached only after the save has been awaited.
            Finish();
        }
    }
}

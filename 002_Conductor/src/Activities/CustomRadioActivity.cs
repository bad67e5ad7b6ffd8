using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Talvora.Core.Player;
using Conductor.Util;

namespace Conductor.Activities
{
    /// <summary>
    /// Adds an internet radio station of the user's own to the player, by its name and stream
    /// address; Result.Ok tells the browser to reload the internet radio list.
    /// </summary>
    [Activity(Label = "CustomRadioActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class CustomRadioActivity : TalvoraBaseActivity
    {
        private EditText _name;
        private EditText _url;
        private Button _add;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_custom_radio);

            FindViewById<ImageView>(Resource.Id.close).Click += (s, e) => Finish();

            _name = FindViewById<EditText>(Resource.Id.radio_name);
            _url = FindViewById<EditText>(Resource.Id.radio_url);
            _add = FindViewById<Button>(Resource.Id.radio_add);
            _add.Enabled = false;
            _name.TextChanged += (s, e) => UpdateAddButton();
            _url.TextChanged += (s, e) => UpdateAddButton();
            _add.Click += Add_Click;

            TalvoraHelper.TalvoraDisconnected += OnTalvoraDisconnected;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            TalvoraHelper.TalvoraDisconnected -= OnTalvoraDisconnected;
        }

        private void UpdateAddButton()
        {
            _add.Enabled = !string.IsNullOrWhiteSpace(_name.Text) && !string.IsNullOrWhiteSpace(_url.Text);
        }

        /// <summary>The player checks the station; its refusal is shown and the form stays.</summary>
        private async void Add_Click(object sender, EventArgs e)
        {
            var adding = TalvoraHelper.CurrentTalvora.AddCustomRadioStationAsync(_name.Text.Trim(), _url.Text.Trim());
            // The waiting dialog stays up after a task that fails: it waits for the task's end instead.
            await this.RunOnBackgroundWithDialog(adding.ContinueWith(_ => { }));
            try
            {
                await adding;
            }
            catch (TalvoraRequestException ex)
            {
                DialogBuilder.Create(this)
                    .SetTitle(Resource.String.custom_radio_failed)
                    .SetMessage(ex.Message)
                    .SetPositiveButton(Resource.String.okay, (s, a) => { })
                    .Show();
                return;
            }

            SetResult(Result.Ok, null);
            Finish();
        }
    }
}

/*
 * Shows a centered volume panel whose controls reflect what the current player's volume controller
 * supports: volume up and down, mute, input, output and phase. When attached to a window, it
 * subscribes to the player connect and disconnect events, picks up the current controller, loads
 * its status and fills the UI. It drops both subscriptions again in Dismiss. Every control handler
 * reads and writes the shared `controller` field and restarts `hideDialogTimer`, which is handed
 * `Dismiss` when created. While the dialog has focus, hardware volume keys are routed to the
 * on-screen up and down buttons.
 */
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

using AndroidX.CardView.Widget;
using Talvora.Core.Player;
using Talvora.Core.Utility;
using Bumptech.Glide;
using Conductor.UI;
using Conductor.Util;

using System;

namespace Conductor.Dialogs
{
    public class VolumeDialog : Dialog
    {
        /// <summary>
        /// Set from the current player when attached and replaced or cleared by the connection
        /// events; every handler returns early or does nothing while it is null.
        /// </summary>
        IVolumeController controller;

        TextView noVolume, direct;
        CardView volumeUpDownContainer, volumeMute;
        ImageView volumeMuteIcon, volumeUp, volumeDown;
        TextView volumeText;
        CardView volumeInput;
        TextView volumeInputText;
        CardView phase;
        TextView phaseText;
        CardView volumeOutput;
        TextView volumeOutputText;

        /// <summary>
        /// Wraps each up or down volume step; built with 75.
        /// </summary>
        Limiter limiter;
        /// <summary>
        /// Constructed with `Dismiss` as its callback and restarted by each user-facing handler, so
        /// interacting with the dialog postpones the dismiss.
        /// </summary>
        Timer hideDialogTimer;

        public bool IsEnabled { get; set; }

        public VolumeDialog(Context context)
            : base(context)
        {
            Activity = (Activity)context;
        }

        Activity Activity { get; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Created here rather than in the constructor, so the timer starts only once the
            // dialog is actually created.
            limiter = new Limiter(75);

            hideDialogTimer = new Timer(5000, Dismiss);
            hideDialogTimer.Start();

            Window.Attributes.Gravity = GravityFlags.Center;
            Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            SetContentView(Resource.Layout.dialog_volume);

            noVolume = FindViewById<TextView>(Resource.Id.NoVolume);
            direct = FindViewById<TextView>(Resource.Id.Direct);

            volumeUpDownContainer = FindViewById<CardView>(Resource.Id.VolumeUpDownContainer);

            volumeMute = FindViewById<CardView>(Resource.Id.VolumeMute);
            volumeMuteIcon = FindViewById<ImageView>(Resource.Id.VolumeMuteIcon);
            volumeMute.Click += VolumeMute_Click;

            volumeUp = FindViewById<ImageView>(Resource.Id.VolumeUp);
            volumeUp.Click += VolumeUp_Click;

            volumeDown = FindViewById<ImageView>(Resource.Id.VolumeDown);
            volumeDown.Click += VolumeDown_Click;

            volumeText = FindViewById<TextView>(Resource.Id.VolumeText);

            volumeInput = FindViewById<CardView>(Resource.Id.VolumeInput);
            volumeInput.Click += VolumeInput_Click;

            volumeInputText = FindViewById<TextView>(Resource.Id.VolumeInputText);

            phase = FindViewById<CardView>(Resource.Id.Phase);
            phase.Click += Phase_Click;

            phaseText = FindViewById<TextView>(Resource.Id.PhaseText);

            volumeOutput = FindViewById<CardView>(Resource.Id.VolumeOutput);
            volumeOutput.Click += VolumeOutput_Click;

            volumeOutputText = FindViewById<TextView>(Resource.Id.VolumeOutputText);


            // Starts with everything hidden except the no-volume notice, until
            // `OnAttachedToWindow` or a connection event supplies a controller.
            UpdateCapability(VolumeControllerCapability.None, false);
        }

        /// <summary>
        /// The event may be raised off the UI thread, so the view changes are posted with
        /// `RunOnUiThread`. They are skipped entirely once the hosting activity is finishing or
        /// destroyed.
        /// </summary>
        void TalvoraHelper_TalvoraDisconnected(object sender, TalvoraDisconnectedEventArgs e)
        {
            if (Activity.IsFinishing || Activity.IsDestroyed) return;

            Activity.RunOnUiThread(() =>
            {
                controller = null;
                UpdateCapability(VolumeControllerCapability.None, false);
            });
        }

        void TalvoraHelper_TalvoraConnected(object sender, EventArgs e)
        {
            if (Activity.IsFinishing || Activity.IsDestroyed) return;

            // Captured outside the lambda. The sender is expected to be the newly connected
            // player; a different type throws here.
            var talvora = (ITalvora)sender;
            Activity.RunOnUiThread(() =>
            {
                controller = talvora.VolumeController;
                if (controller == null)
                    UpdateCapability(VolumeControllerCapability.None, false);
                else
                    InitUI(controller);
            });
        }

        /// <summary>
        /// Refreshes all controls from one controller. `InitVolumeController` uses the argument,
        /// while the other three steps read the `controller` field.
        /// </summary>
        void InitUI(IVolumeController controller)
        {
            InitVolumeController(controller);
            InitPhase();
            InitInput();
            InitOutput();
        }

        void InitOutput()
        {
            if (controller == null)
                return;

            volumeOutputText.Text = controller.CurrentOutput;
        }

        void InitInput()
        {
            if (controller == null)
                return;

            volumeInputText.Text = controller.CurrentSource;
        }

        void VolumeOutput_Click(object sender, EventArgs e)
        {
            if (controller == null) return;

            hideDialogTimer.RestartTimer();



            // The popup lists the display names from `AvailableOutputs`. The chosen name is mapped
            // back to its key by the first entry whose value matches. If no entry matches,
            // `FirstOrDefault` yields a default pair, and its default key is passed on.
            var popup = new PopupMenu(Context, volumeOutput);
            popup.MenuItemClick += async (_s, _e) =>
            {
                hideDialogTimer.RestartTimer();

                var selectedItem = _e.Item.ToString();
                volumeOutputText.Text = selectedItem;
                var output = controller.AvailableOutputs.FirstOrDefault(x => x.Value == selectedItem).Key;

                await controller.SelectOutput(output);

                // Re-reads volume, mute state and capability after the switch, because the output
                // in use can change which controls are shown.
                InitVolumeController(controller);
            };

            foreach (var availableOutput in controller.AvailableOutputs)
                popup.Menu.Add(availableOutput.Value);

            popup.Show();
        }

        async void Phase_Click(object sender, EventArgs e)
        {
            if (controller == null)
                return;

            hideDialogTimer.RestartTimer();

            // Toggles from the controller's current value and then redraws from the controller,
            // not from a local flag.
            await controller.SetPhase(!controller.IsPhasePlus);
            InitPhase();
        }

        void InitPhase()
        {
            if (controller == null)
                return;

            // Plus is shown in the accent color; minus is shown in red.
            phaseText.Text = controller.IsPhasePlus ? "Phase+" : "Phase-";
            phaseText.SetTextColor(controller.IsPhasePlus ? Colors.AccentColor : Color.Red);
        }

        void InitVolumeController(IVolumeController controller)
        {
            volumeText.Text = controller.CurrentVolume;
            MuteUI(controller.IsMuted);

            UpdateCapability(controller.Capability, controller.UsingDirectOutput);
        }

        void VolumeInput_Click(object sender, EventArgs e)
        {
            if (controller == null)
                return;

            hideDialogTimer.RestartTimer();

            var popup = new PopupMenu(Context, volumeInput);
            popup.MenuItemClick += async (_s, _e) =>
            {
                hideDialogTimer.RestartTimer();

                var selectedItem = _e.Item.ToString();
                var input = controller.AvailableInputs.FirstOrDefault(x => x.Value == selectedItem).Key;

                await controller.SelectInput(input);

                // For the two direct inputs the label comes from the controller's `CurrentSource`
                // rather than the menu text, and the volume text is refreshed afterward in both
                // cases.
                if (input == VolumeInput.DirectAnalog || input == VolumeInput.DirectDigital)
                    volumeInputText.Text = controller.CurrentSource;
                else
                    volumeInputText.Text = selectedItem;

                volumeText.Text = controller.CurrentVolume;
            };

            foreach (var availableInput in controller.AvailableInputs)
                popup.Menu.Add(availableInput.Value);

            popup.Show();
        }

        void VolumeMute_Click(object sender, EventArgs e)
        {
            hideDialogTimer.RestartTimer();

            if (controller != null)
            {
                // The icon is flipped from the state read before `ToggleMute` runs, so the UI
                // shows the new state without waiting for the controller.
                MuteUI(!controller.IsMuted);
                controller.ToggleMute();
            }
        }

        void MuteUI(bool isMuted)
        {
            var resource = isMuted ? Resource.Drawable.ic_volume_off : Resource.Drawable.ic_volume_up;
            var tint = isMuted ? Color.Red : Colors.PrimaryTextColor;

            Glide.With(Context).Load(resource).Into(volumeMuteIcon);
            volumeText.SetTextColor(tint);
        }

        /// <summary>
        /// `capability` is a flag set and each control follows its own flag. For example,
        /// UpDown|Mute shows the up/down container and mute, and hides input, output, phase and the
        /// no-volume notice. The notice appears only for exactly None.
        /// </summary>
        void UpdateCapability(VolumeControllerCapability capability, bool directOutput)
        {
            direct.SetVisibility(directOutput);

            noVolume.SetVisibility(capability == VolumeControllerCapability.None);
            volumeUpDownContainer.SetVisibility(capability.HasFlag(VolumeControllerCapability.UpDown));
            volumeMute.SetVisibility(capability.HasFlag(VolumeControllerCapability.Mute));
            volumeInput.SetVisibility(capability.HasFlag(VolumeControllerCapability.Input));
            volumeOutput.SetVisibility(capability.HasFlag(VolumeControllerCapability.Output));
            phase.SetVisibility(capability.HasFlag(VolumeControllerCapability.Phase));
        }

        public override bool DispatchKeyEvent(KeyEvent e)
        {
            // Hardware volume keys press the on-screen buttons once per press, on key-down, and
            // both their key-down and key-up are consumed, so they do not reach the default key
            // handling while the dialog has focus.
            if (e.KeyCode == Keycode.VolumeDown)
            {
                if (e.Action == KeyEventActions.Down)
                    ViewUtil.TouchView(volumeDown);
                return true;
            }
            else if (e.KeyCode == Keycode.VolumeUp)
            {
                if (e.Action == KeyEventActions.Down)
                    ViewUtil.TouchView(volumeUp);
                return true;
            }
            else
            {
                return base.DispatchKeyEvent(e);
            }
        }

        void VolumeDown_Click(object sender, EventArgs e)
        {
            // Steps are ignored while direct output is in use, and also when a hardware key
            // triggers the button.
            if (controller == null || controller.UsingDirectOutput) return;

            limiter.Do(async () =>
            {
                hideDialogTimer.RestartTimer();

                // The mute look is cleared before the step is sent, and the volume text is updated
                // from the controller after it completes.
                if (controller.IsMuted)
                    MuteUI(false);

                await controller.VolumeDownAsync();
                volumeText.Text = controller.CurrentVolume;

                Log.Debug("VolumeDialog", "Volume Down");
            });
        }

        void VolumeUp_Click(object sender, EventArgs e)
        {
            if (controller == null || controller.UsingDirectOutput) return;

            limiter.Do(async () =>
            {
                hideDialogTimer.RestartTimer();

                if (controller.IsMuted)
                    MuteUI(false);

                await controller.VolumeUpAsync();
                volumeText.Text = controller.CurrentVolume;

                Log.Debug("VolumeDialog", "Volume Up");
            });
        }

        public override async void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            // The connection events are followed while the dialog is shown; Dismiss stops that.
            TalvoraHelper.TalvoraConnected += TalvoraHelper_TalvoraConnected;
            TalvoraHelper.TalvoraDisconnected += TalvoraHelper_TalvoraDisconnected;
            // With no connected player, `controller` stays null and only the no-volume notice
            // shows.
            controller = TalvoraHelper.CurrentTalvora?.VolumeController;

            if (controller == null)
            {
                UpdateCapability(VolumeControllerCapability.None, false);
            }
            else
            {
                // Status is loaded before the UI is filled so the first values shown come from the
                // controller.
                await controller.LoadVolumeStatus();

                InitUI(controller);
            }
        }

        public override void Dismiss()
        {
            // Unsubscribing here pairs with the subscription in `OnAttachedToWindow`, so a
            // dismissed dialog stops reacting to connection changes.
            base.Dismiss();
            TalvoraHelper.TalvoraConnected -= TalvoraHelper_TalvoraConnected;
            TalvoraHelper.TalvoraDisconnected -= TalvoraHelper_TalvoraDisconnected;
        }
    }

    static class VolumeDialogExtensions
    {
        public static void SetVisibility(this View view, bool visible)
        {
            // Uses Gone rather than Invisible, so hidden controls take no layout space.
            view.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}

/*
 * Keeps the app's single connected player and republishes its events as static events, so
 * subscribers stay attached across reconnects. ConnectWithDialogAsync first calls
 * RegisterWithUIAsync, which loops through passcode prompts until the player is registered, the
 * user cancels, or it turns out not to be a player. It then calls ConnectAsync, which drops any
 * previous player, connects and subscribes the forwarding handlers. DisconnectAsync removes those
 * handlers on a user disconnect, and OnTalvoraDisconnected removes them when the player drops the
 * link. Both raise TalvoraDisconnected, with ByUser telling the two cases apart.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Text;
using Android.Widget;
using Talvora.Core.Abstractions;
using Talvora.Core.Data.DB;
using Talvora.Core.Player;
using Conductor.Util;

namespace Conductor
{
    public static class TalvoraHelper
    {
        /// <summary>
        /// Set before a connect attempt finishes and cleared on failure, on every DisconnectAsync
        /// call and when the player reports a disconnect.
        /// </summary>
        private static ITalvora _talvora;

        public static ITalvora CurrentTalvora => _talvora;

        public static event EventHandler TalvoraConnected;
        public static event EventHandler<TalvoraDisconnectedEventArgs> TalvoraDisconnected;
        public static event EventHandler<bool> TalvoraDatabaseOpened;
        public static event EventHandler<DatabaseUpdatedEventArgs> TalvoraDatabaseUpdated;
        public static event EventHandler<DatabaseDownloadingEventArgs> DatabaseDownloadStarted;
        /// <summary>
        /// Arguments are forwarded unchanged from the player's download progress event; the tuple's
        /// fields are not read here.
        /// </summary>
        public static event EventHandler<Tuple<string, long, long>> DatabaseDownloadProgressChanged;
        public static event EventHandler<SongChangedEventArgs> SongChanged;
        public static event EventHandler<PlaylistUpdatedEventArgs> PlaylistUpdated;

        /// <summary>
        /// Returns false at once, after an information dialog, when Wi-Fi is off. Otherwise it
        /// tries the player last used on the current network. If that player is missing, fails or
        /// is cancelled, it falls back to the browser dialog and returns that dialog's result.
        /// </summary>
        public static async Task<bool> ConnectToLastConnectedTalvoraAsync(Activity activity)
        {
            if (!Util.DeviceUtility.IsWifiConnected(activity))
            {
                // The OK handler does nothing; Show does not block, so the method returns false
                // before the user closes the dialog.
                DialogBuilder.Create(activity)
                             .SetTitle(Resource.String.App_NoWifiConnection_Title)
                             .SetMessage(Resource.String.App_NoWifiConnection_Message)
                             .SetCancelable(false)
                             .SetPositiveButton(Resource.String.App_OK, (s, e) => { })
                             .Show();

                return false;
            }

            string ssid = Util.DeviceUtility.GetSSID(activity);

            // The SSID keys the lookup, so another network can yield a different player or null.
            ITalvora lastConnectedTalvora = await TalvoraBrowser.GetLastConnectedTalvoraAsync(ssid);
            ConnectionState state = await ConnectWithDialogAsync(lastConnectedTalvora, activity, ssid);
            if (state == ConnectionState.Successed)
                return true;

            return await MainActivityHelper.ShowTalvoraBrowserDialog(activity);
        }

        /// <summary>
        /// Registration comes first, then the connection behind a waiting dialog. NotTalvora
        /// becomes Failed, Cancelled is passed through, and a null ssid is read from the context.
        /// </summary>
        public static async Task<ConnectionState> ConnectWithDialogAsync(ITalvora talvora, Context context, string ssid = null)
        {
            if (talvora == null)
                return ConnectionState.Failed;
            ConnectionState registerState = await RegisterWithUIAsync(talvora, context);
            // RegisterWithUIAsync returns only NotTalvora, Cancelled or Registered, so reaching
            // the connect step means registration succeeded.
            if (registerState == ConnectionState.NotTalvora)
            {
                return ConnectionState.Failed;
            }
            else if (registerState == ConnectionState.Cancelled)
            {
                return ConnectionState.Cancelled;
            }
            string talvoraName = talvora.Name ?? talvora.ConnectionInfo.IPV4Address;
            // The connect task starts running as soon as it is built as an argument, before the
            // dialog is created; the dialog only covers the await.
            return await ActivityHelper.RunOnBackgroundWithDialog(context,
                                    ssid == null ? ConnectAsync(talvora, context) : ConnectAsync(talvora, ssid),
                                    context.GetString(Resource.String.App_ConnectingToDialogMessage, talvoraName));
        }

        /// <summary>
        /// Loops until the player reports it is registered, the user enters the passcode it shows,
        /// the user cancels, or the passcode equals the NOT_TALVORA sentinel. Each round fetches
        /// the passcode info again, so a wrong entry leads to a new prompt. Exceptions from
        /// RegisterHelper propagate to the caller.
        /// </summary>
        public static async Task<ConnectionState> RegisterWithUIAsync(ITalvora talvora, Context context)
        {
            while (true)
            {
                TalvoraPassCodeInfo info = await RegisterHelper.GetPasscodeAsync(talvora);

                if (info.IsRegistered)
                {
                    break;
                }

                if (info.Passcode == "NOT_TALVORA")
                {
                    return ConnectionState.NotTalvora;
                }

                string input = await GetPasscodeFromUIAsync(context, talvora.Name ?? talvora.ConnectionInfo.IPV4Address, info.Passcode);
                // Null means the negative button was pressed.
                if (input == null)
                {
                    // Not awaited, so the cancellation returns without waiting for the player to
                    // hide the code.
                    RegisterHelper.HidePasscodeAsync(talvora);
                    return ConnectionState.Cancelled;
                }

                // Compared as exact strings, so spaces or extra digits make a mismatch; on a match
                // the loop ends with Registered.
                if (info.Passcode == input)
                {
                    await RegisterHelper.RegisterAsync(talvora, info.Passcode, input);
                    break;
                }

                // Waits for OK on the failure dialog before the next round, so prompts never
                // stack.
                var tcs = new TaskCompletionSource<bool>();
                DialogBuilder.Create(context)
                             .SetTitle(Resource.String.RegisterFailed)
                             .SetMessage(Resource.String.TryAgain)
                             .SetCancelable(false)
                             .SetPositiveButton(Resource.String.App_OK, (sender, e) => tcs.TrySetResult(true))
                             .Show();
                await tcs.Task;
            }
            return ConnectionState.Registered;
        }

        /// <summary>
        /// Completes when the user presses a button, with the typed text for Register (possibly
        /// empty) or null for Cancel. The editor uses numeric input.
        /// </summary>
        public static Task<string> GetPasscodeFromUIAsync(Context context,
                                                          string talvoraName,
                                                          string forDebugging = null)
        {
            var tcs = new TaskCompletionSource<string>();

            (LinearLayout layout, EditText editText, _) = DialogBuilder.CreateEditor(context, 6, context.GetString(Resource.String.TalvoraInitialPassword), inputType: InputTypes.ClassNumber);

            string title = context.GetString(Resource.String.TalvoraNeedsToRegister, talvoraName);
            DialogBuilder.Create(context)
                .SetTitle(title)
                .SetMessage(Resource.String.TalvoraNeedsToRegister_Message)
                .SetView(layout)
                .SetCancelable(false)
                .SetPositiveButton(Resource.String.App_Register, (sender, e) =>
                {
                    tcs.TrySetResult(editText.Text);
                })
                .SetNegativeButton(Resource.String.TalvoraWarning_Cancel, (sender, e) => { tcs.TrySetResult(null); })
                .Show();

            return tcs.Task;
        }

        /// <summary>
        /// The previous player is dropped first, so handlers are attached to only one player.
        /// _talvora is set before connecting, so CurrentTalvora already returns the new player
        /// meanwhile, and it is reset to null on failure.
        /// </summary>
        private static async Task<ConnectionState> ConnectAsync(ITalvora talvora, string ssid)
        {
            // ConfigureAwait(false) means the rest of this method may run off the UI thread,
            // including the TalvoraConnected event below.
            await DisconnectAsync().ConfigureAwait(false);

            _talvora = talvora;
            bool result = await talvora.ConnectAsync(ssid).ConfigureAwait(false);
            if (result)
            {
                // Subscribed only after a successful connect; DisconnectAsync likewise
                // unsubscribes only a player that is still connected.
                talvora.OnDatabaseOpened += OnDatabaseOpened;
                talvora.OnDatabaseUpdated += OnDatabaseUpdated;
                talvora.OnDBDownloadStarted += OnDatabaseDownloadStarted;
                talvora.OnDBDownloadProgress += OnDatabaseDownloading;
                talvora.Status.CurrentSongChanged += OnCurrentSongChanged;
                talvora.Controller.PlaylistUpdated += OnPlaylistUpdated;
                talvora.Disconnected += OnTalvoraDisconnected;
                // The sender is the newly connected player.
                TalvoraConnected?.Invoke(talvora, EventArgs.Empty);
            }
            else
            {
                _talvora = null;
            }

            return result ? ConnectionState.Successed : ConnectionState.Failed;
        }

        private static async Task<ConnectionState> ConnectAsync(ITalvora talvora, Context context)
        {
            string ssid = Util.DeviceUtility.GetSSID(context);

            return await ConnectAsync(talvora, ssid);
        }
        /// <summary>
        /// The handlers are removed before the player's own disconnect is awaited, so its
        /// Disconnected event cannot reach OnTalvoraDisconnected and raise a second notification;
        /// only the ByUser true event is raised.
        /// </summary>
        public static async Task DisconnectAsync()
        {
            // Only a connected player is unsubscribed and disconnected, but _talvora is always
            // cleared.
            if (_talvora != null && _talvora.IsConnected())
            {
                _talvora.OnDatabaseOpened -= OnDatabaseOpened;
                _talvora.OnDatabaseUpdated -= OnDatabaseUpdated;
                _talvora.OnDBDownloadStarted -= OnDatabaseDownloadStarted;
                _talvora.OnDBDownloadProgress -= OnDatabaseDownloading;
                _talvora.Status.CurrentSongChanged -= OnCurrentSongChanged;
                _talvora.Controller.PlaylistUpdated -= OnPlaylistUpdated;
                _talvora.Disconnected -= OnTalvoraDisconnected;

                await _talvora.DisconnectAsync().ConfigureAwait(false);

                TalvoraDisconnected?.Invoke(_talvora, new TalvoraDisconnectedEventArgs { ByUser = true });
            }

            _talvora = null;

        }

        /// <summary>
        /// Each forwarder passes the player as sender and the arguments unchanged to the matching
        /// static event; with no subscribers nothing happens.
        /// </summary>
        private static void OnDatabaseOpened(object sender, bool e)
        {
            TalvoraDatabaseOpened?.Invoke(sender, e);
        }

        private static void OnDatabaseUpdated(object sender, DatabaseUpdatedEventArgs e)
        {
            TalvoraDatabaseUpdated?.Invoke(sender, e);
        }

        private static void OnDatabaseDownloadStarted(object sender, DatabaseDownloadingEventArgs e)
        {
            DatabaseDownloadStarted?.Invoke(sender, e);
        }

        private static void OnDatabaseDownloading(object sender, Tuple<string, long, long> e)
        {
            DatabaseDownloadProgressChanged?.Invoke(sender, e);
        }

        private static void OnCurrentSongChanged(object sender, SongChangedEventArgs e)
        {
            SongChanged?.Invoke(sender, e);
        }

        private static void OnPlaylistUpdated(object sender, PlaylistUpdatedEventArgs e)
        {
            PlaylistUpdated?.Invoke(sender, e);
        }

        /// <summary>
        /// Runs when the player reports a dropped link. It removes the same seven handlers as
        /// DisconnectAsync without calling the player's disconnect, clears _talvora and reports
        /// ByUser false. The sender is cast, so it must be the player that raised the event.
        /// </summary>
        private static void OnTalvoraDisconnected(object sender, EventArgs e)
        {
            var talvora = (ITalvora)sender;
            talvora.OnDatabaseOpened -= OnDatabaseOpened;
            talvora.OnDatabaseUpdated -= OnDatabaseUpdated;
            talvora.OnDBDownloadStarted -= OnDatabaseDownloadStarted;
            talvora.OnDBDownloadProgress -= OnDatabaseDownloading;
            talvora.Status.CurrentSongChanged -= OnCurrentSongChanged;
            talvora.Controller.PlaylistUpdated -= OnPlaylistUpdated;
            talvora.Disconnected -= OnTalvoraDisconnected;
            _talvora = null;

            TalvoraDisconnected?.Invoke(sender, new TalvoraDisconnectedEventArgs { ByUser = false });
        }

    }
}

/*
 * Builds the popup menus, filter tabs, device-picker dialogs and notices that the main screen
 * shows, as extension methods on activities, views and the streaming service manager. Popup and
 * dialog helpers return a Task that completes through TaskCompletionSource.TrySetResult, so
 * whichever of a click, a dismiss or a cancel comes first sets the result. Menu item ids are
 * indexes into the service list, which InitializePopupMenu fills in order. The device picker goes
 * from the endpoint adapter to CreateAlertDialog and, through its manual-input button, to
 * CreateManualInputDialog and OnTalvoraAddedManually. All of these report success through the same
 * onConnected callback.
 */
using Talvora.Core;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Player;
using AndroidX.Core.Content;
using AndroidX.AppCompat.App;
using Talvora.Core.UI;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Conductor.UI;
using Conductor.Adapters;
using Conductor.Activities;
using Google.Android.Material.TextField;
using AndroidX.Preference;
using Android.Net;
using Android.Content;
using Android.Views;
using Android.OS;
using Android.Text;

namespace Conductor
{
    internal static class MainActivityHelper
    {
        /// <summary>
        /// Shows the logged-in services, with Local first, and completes with the chosen
        /// ContentType, or ContentType.None when the menu closes without a choice. While it is
        /// open, login changes rebuild the menu in place.
        /// </summary>
        public static Task<ContentType> ShowServicePopup(this Android.App.Activity activity, Android.Views.View anchor, IStreamingServiceManager serviceManager, bool useSearching = false)
        {
            var tcs = new TaskCompletionSource<ContentType>();

            // Any SearchResults entry is removed before the menu is built, so menu indexes and
            // list positions stay aligned.
            var services = serviceManager.GetServiceTypes();
            if (useSearching) {
                services.Remove(ContentType.SearchResults);
            }
            var popup = new Android.Widget.PopupMenu(activity, anchor);
            InitializePopupMenu(activity, popup.Menu, services);

            popup.MenuItemClick += (object sender, Android.Widget.PopupMenu.MenuItemClickEventArgs e) =>
            {
                // The item id is the position in services. The lambda captures the variable
                // itself, so after a login refresh it indexes the new list.
                var type = services[e.Item.ItemId];
                tcs.TrySetResult(type);
            };

            popup.DismissEvent += (object sender, Android.Widget.PopupMenu.DismissEventArgs e) =>
            {
                // A click also dismisses the popup, but the click has already set the result, so
                // this TrySetResult then does nothing.
                tcs.TrySetResult(ContentType.None);
            };

            popup.Show();

            // This handler follows the service manager only while the popup is open.
            System.Action<IStreamingService> loginStatusChanged = (service) =>
            {
                // The refreshed list is taken again from GetServiceTypes, without SearchResults
                // when useSearching removed it before.
                services = serviceManager.GetServiceTypes();
                if (useSearching) {
                    services.Remove(ContentType.SearchResults);
                }

                // Login status can change off the UI thread, while menu changes must be made on
                // it.
                activity.RunOnUiThread(() =>
                {
                    InitializePopupMenu(activity, popup.Menu, services);
                });
            };
            serviceManager.ServiceLoginStatusChanged += loginStatusChanged;
            // The handler is unsubscribed on dismiss, so the service manager stops holding the
            // closed popup and activity.
            popup.DismissEvent += (object sender, Android.Widget.PopupMenu.DismissEventArgs e) =>
            {
                serviceManager.ServiceLoginStatusChanged -= loginStatusChanged;
            };

            return tcs.Task;
        }

        public static Task<LayoutType> ShowAlbumLayoutTypePopup(this Android.App.Activity activity, Android.Views.View anchor)
        {
            // Only a menu item click completes this task. A dismiss without a choice leaves it
            // pending.
            var tcs = new TaskCompletionSource<LayoutType>();

            var popup = new Android.Widget.PopupMenu(activity, anchor);
            var menu = popup.Menu;
            // The item ids 0, 1 and 2 are cast straight to LayoutType, so they must match that
            // enum's values.
            menu.Add(0, 0, 0, activity.GetSpan(Resource.Drawable.vector_popup_pin, Resource.String.pin_of_grid));
            menu.Add(0, 1, 1, activity.GetSpan(Resource.Drawable.vector_popup_hundrends, Resource.String.module_of_list));
            menu.Add(0, 2, 2, activity.GetSpan(Resource.Drawable.vector_popup_pin34, Resource.String.pin_of_list));

            popup.MenuItemClick += (object sender, Android.Widget.PopupMenu.MenuItemClickEventArgs e) =>
            {
                var type = (LayoutType)e.Item.ItemId;
                tcs.TrySetResult(type);
            };

            popup.Show();

            return tcs.Task;
        }

        /// <summary>
        /// Returns a new mutable list each call, so callers may remove entries without touching the
        /// manager's state.
        /// </summary>
        public static IList<ContentType> GetServiceTypes(this IStreamingServiceManager serviceManager)
        {
            var list = serviceManager.LoggedInServices().Select((service) =>
            {
                return service.ServiceType;
            }).ToList();

            // Local is always at index 0, even when no service is logged in.
            list.Insert(0, ContentType.Local);

            return list;
        }

        private static void InitializePopupMenu(Android.Content.Context context, Android.Views.IMenu menu, IList<ContentType> services)
        {
            // Clearing first lets the same menu be rebuilt after a login change without duplicate
            // items.
            menu.Clear();

            var index = 0;
            foreach (var service in services)
            {
                var text = context.GetSpan(service.GetIconResId(), service.GetName());
                // The id and the order both equal the list position, which is what the click
                // handler relies on.
                menu.Add(0, index, index, text);
                index++;
            }
        }

        /// <summary>
        /// Prefixes the text with an icon drawn 30dp square. For example, a density of 2.0 gives 60
        /// by 60 pixels.
        /// </summary>
        private static Android.Text.SpannableString GetSpan(this Android.Content.Context context, int iconResId, string text)
        {
            var drawable = ContextCompat.GetDrawable(context, iconResId);

            int size = (int)(context.Resources.DisplayMetrics.Density * 30);
            drawable.SetBounds(0, 0, size, size);

            // The image span replaces the first of the four spaces, and the other three leave a
            // gap between the icon and the text.
            var ss = new Android.Text.SpannableString("    " + text);

            var imageSpan = new VerticalAlignImageSpan(drawable);
            ss.SetSpan(imageSpan, 0, 1, Android.Text.SpanTypes.InclusiveExclusive);

            return ss;
        }

        private static Android.Text.SpannableString GetSpan(this Android.Content.Context context, int iconResId, int textResId)
        {
            return GetSpan(context, iconResId, context.GetString(textResId));
        }

        /// <summary>
        /// Any type without its own case, including None, falls back to the local source icon.
        /// </summary>
        private static int GetIconResId(this ContentType service)
        {
            switch (service)
            {
                case ContentType.Local: return Resource.Drawable.source_local;
                case ContentType.Qobuz: return Resource.Drawable.vector_qubuz;
                case ContentType.Tidal: return Resource.Drawable.source_tidal;
                case ContentType.ChineseRadio: return Resource.Drawable.source_hires;
                case ContentType.Tunein: return Resource.Drawable.source_tunein;
                case ContentType.Netease: return Resource.Drawable.source_netease;
                case ContentType.SearchResults: return Resource.Drawable.vector_magnifier;
                case ContentType.None: return Resource.Drawable.source_local;
            }
            return Resource.Drawable.source_local;
        }

        private static readonly string[] defaultFolderFilter = { "Classic", "Pop", "Jazz", "Local", "Misc." };

        /// <summary>
        /// Rebuilds the filter toggle tabs; with no filters given, the default folder names are
        /// shown and the tab row is disabled, and with filters it is enabled.
        /// </summary>
        public static void InitializeFilters(this Android.Views.View view, bool isLocal, IEnumerable<string> filters = null)
        {
            // Views whose layout has no filter tab row are left untouched.
            var filterTabs = view.FindViewById<Android.Widget.LinearLayout>(Resource.Id.filterTabs);
            if (filterTabs == null) {
                return;
            }
            var context = view.Context;
            var density = context.Resources.DisplayMetrics.Density;

            // The sizes are given in dp and converted to pixels. At a density of 3.0 this gives a
            // height of 90, a margin of 15 and a vertical margin of 27.
            var height = (int)(30 * density);
            var margin = (int)(5 * density);
            var verticalMargin = (int)(9 * density);

            var @params = new Android.Views.ViewGroup.MarginLayoutParams(
                Android.Views.ViewGroup.LayoutParams.WrapContent,
                height
            );

            // Every tab shares the single @params instance. The margins set below still apply,
            // because tabs are only added after that call.
            void AddTab(string filter) {
                var tab = new Android.Widget.ToggleButton(
                    new Android.Views.ContextThemeWrapper(context, Resource.Style.FilterToggleStyle), null, 0
                    )
                {
                    Text = filter,
                    TextOn = filter,
                    TextOff = filter,
                    LayoutParameters = @params
                };
                filterTabs.AddView(tab);
            }

            @params.SetMargins(margin, verticalMargin, margin, verticalMargin);
            if (view == null) {
                return;
            }

            // Existing tabs are removed first, so a repeated call replaces the row instead of
            // appending to it.
            filterTabs.RemoveAllViews();

            filterTabs.Enabled = filters != null;
            if (filters == null) {
                filters = defaultFolderFilter;
            }

            // For local content an extra "off" tab comes first. With no filters given, the row
            // then holds six tabs: off plus the five default names.
            if (isLocal) {
                AddTab(context.GetString(Resource.String.off));
            }

            foreach (var filter in filters)
            {
                AddTab(filter);
            }
        }

        /// <summary>
        /// The list is static, so it is shared by every caller for the life of the process.
        /// </summary>
        public static List<Badge> Badges { get; } = new List<Badge>();

        /// <summary>
        /// Completes with true only when a device connects. Cancel, back, a failed connection or a
        /// resolve failure complete it with false. Only the first outcome counts.
        /// </summary>
        public static Task<bool> ShowTalvoraBrowserDialog(this Android.App.Activity activity)
        {
            var source = new TaskCompletionSource<bool>();

            TalvoraEndPointAdapter adapter = GetTalvoraEndPointAdapter(activity, (bool connected) =>
            {
                source.TrySetResult(connected);
            });

            AlertDialog alertDialog = CreateAlertDialog(activity, adapter, () =>
            {
                source.TrySetResult(false);
            }, (bool connected) =>
            {
                source.TrySetResult(connected);
            });

            alertDialog.CancelEvent += (_s, _e) => {
                source.TrySetResult(false);
            };

            alertDialog.Show();

            // Activities that implement ITalvoraBrowsableActivity are handed the dialog so they
            // can manage it.
            if (activity is ITalvoraBrowsableActivity browsableActivity)
            {
                browsableActivity.RegisterAlertDialog(alertDialog);
            }

            // Discovery starts after the dialog is shown and is stopped by the dismiss handler
            // that CreateAlertDialog attaches.
            adapter.StartDiscovery();

            return source.Task;
        }


        /// <summary>
        /// This overload wires up no completion. The adapter passed in must carry its own selection
        /// handlers.
        /// </summary>
        public static void ShowTalvoraBrowserDialog(this Android.App.Activity activity, TalvoraEndPointAdapter adapter)
        {
            var alertDialog = CreateAlertDialog(activity, adapter);
            alertDialog.Show();

            adapter.StartDiscovery();
        }


        /// <summary>
        /// Creates an adapter whose selection connects to the endpoint. onConnected gets true only
        /// on Connected. A cancel gives false with no message, and any other state shows a failure
        /// dialog and then gives false.
        /// </summary>
        public static TalvoraEndPointAdapter GetTalvoraEndPointAdapter(Android.App.Activity activity, System.Action<bool> onConnected = null)
        {
            var adapter = new TalvoraEndPointAdapter(activity);

            adapter.TalvoraSelected += async (object sender, ITalvoraEndPoint endPoint) =>
            {
                var talvoraName = endPoint.Name;

                // The name is read before the await, so the failure message can still use it.
                ConnectionState state = await TalvoraHelper.ConnectWithDialogAsync(TalvoraFactory.Create(endPoint), activity);
                if (state == ConnectionState.Connected)
                {
                    onConnected?.Invoke(true);
                    return;
                }
                else if (state != ConnectionState.Canceled)
                {
                    Conductor.Util.DialogBuilder.Create(activity)
                        .SetTitle(Resource.String.fail_to_connect)
                        .SetMessage(activity.GetString(Resource.String.check_network_connection, new Java.Lang.Object[] { talvoraName }))
                        .SetPositiveButton(Resource.String.okay, (s, e) => { })
                        .Show();
                }
                onConnected?.Invoke(false);
            };

            adapter.ResolveFailed += (sender, talvoraName) =>
            {
                Conductor.Util.DialogBuilder.Create(activity)
                    .SetTitle(Resource.String.fail_to_connect)
                    .SetMessage(activity.GetString(Resource.String.check_network_connection, new Java.Lang.Object[] { talvoraName }))
                    .SetPositiveButton(Resource.String.okay, (s, e) => { })
                    .Show();
                onConnected?.Invoke(false);
            };

            return adapter;
        }


        /// <summary>
        /// Builds the device list dialog. Choosing a row goes to adapter.OnDialogClick, and any
        /// dismiss stops discovery.
        /// </summary>
        static AlertDialog CreateAlertDialog(Android.Content.Context context, BrowserAdapter adapter, System.Action onCanceled = null, System.Action<bool> onConnected = null)
        {
            var builder = Conductor.Util.DialogBuilder.Create(context);

            builder.SetTitle(Resource.String.select_talvora)
                .SetAdapter(adapter, adapter.OnDialogClick)
                .SetNeutralButton(Resource.String.manual_input, (s, e) => {
                    // Manual entry opens a second dialog, which reports to the picker's
                    // onCanceled and onConnected.
                    var manualInputDialog = CreateManualInputDialog(context, onCanceled, onConnected);
                    manualInputDialog.Show();
                })
                .SetNegativeButton(Resource.String.cancel, (s, e) => {
                    onCanceled?.Invoke();
                });

            var alertDialog = builder.Create();
            alertDialog.DismissEvent += (s, e) => {
                adapter.StopDiscovery();
            };

            return alertDialog;
        }

        static AlertDialog CreateManualInputDialog(Android.Content.Context context, System.Action onCanceled = null, System.Action<bool> onConnected = null)
        {
            // The editor is limited to 15 characters, the length of the longest dotted IPv4
            // address, for example 255.255.255.255.
            var (view, editText, layout) = Conductor.Util.DialogBuilder.CreateEditor(context, 15, context.GetString(Resource.String.ip_address), Android.Text.InputTypes.ClassText);

            var builder = Conductor.Util.DialogBuilder.Create(context);

            builder.SetTitle(Resource.String.ip_address)
                .SetMessage(Resource.String.enter_the_device_ip_address)
                .SetView(view)
                .SetPositiveButton(Resource.String.ok, (s, e) => {
                    OnTalvoraAddedManually(editText.Text, onConnected);
                })
                .SetNegativeButton(Resource.String.cancel, (s, e) => {
                    onCanceled?.Invoke();
                });

            var alertDialog = builder.Create();
            // Cancelling with back or an outside tap counts the same as the Cancel button.
            alertDialog.CancelEvent += (_s, _e) => {
                onCanceled?.Invoke();
            };

            return alertDialog;
        }

        /// <summary>
        /// The method is async void, so callers cannot await it and hear the result only through
        /// onConnected. It shows its dialogs on the platform's current activity, not on the
        /// dialog's context.
        /// </summary>
        async static void OnTalvoraAddedManually(string ipAddress, System.Action<bool> onConnected = null)
        {
            var context = Xamarin.Essentials.Platform.CurrentActivity;

            if (!ValidateIPv4(ipAddress))
            {
                Conductor.Util.DialogBuilder.Create(context)
                    .SetTitle(Resource.String.fail_to_connect)
                    .SetMessage(Resource.String.enter_valid_ip_address)
                    .SetPositiveButton(Resource.String.okay, (s, e) => { })
                    .Show();
                onConnected?.Invoke(false);
                return;
            }

            // Only FailedToConnect shows an error here. Any state other than Connected still
            // reports false.
            var state = await TalvoraHelper.ConnectWithDialogAsync(TalvoraFactory.CreateManually(null, ipAddress, 12019, 80), context);
            if (state == ConnectionState.FailedToConnect)
            {
                Conductor.Util.DialogBuilder.Create(context)
                    .SetTitle(Resource.String.fail_to_connect)
                    .SetMessage(context.GetString(Resource.String.check_network_connection, new Java.Lang.Object[] { ipAddress }))
                    .SetPositiveButton(Resource.String.okay, (s, e) => { })
                    .Show();
            }
            onConnected?.Invoke(state == ConnectionState.Connected);
        }

        private static bool ValidateIPv4(string ipAddress)
        {
            if (Enumerable.Count<char>(ipAddress, (ch) => ch == '.') != 3)
            {
                return false;
            }
            return IPAddress.TryParse(ipAddress, out _);
        }

        public static void Show32bitDeviceWarningMessage(this Android.App.Activity activity)
        {
            ISharedPreferences pref = PreferenceManager.GetDefaultSharedPreferences(activity);

            // Nothing is shown on devices that list any 64-bit ABI, or once the user has opted
            // out.
            if (Build.Supported64BitAbis.Count > 0) return;
            if (pref.GetBoolean("32bitDialogDoNotShowAgain", false)) return;

            View dialogView = activity.LayoutInflater.Inflate(Resource.Layout.layout_template_dialog_checkbox, null);
            var checkBox = dialogView.FindViewById<Android.Widget.CheckBox>(Resource.Id.checkbox);
            checkBox.SetText(Resource.String.do_not_show_again);

            var dialog = Util.DialogBuilder.Create(activity)
                .SetTitle(Resource.String.system_notice)
                .SetMessage(Resource.String.end_of_support_notification)
                .SetView(dialogView)
                .SetPositiveButton(Resource.String.okay, (_s, _e) => { })
                .SetNeutralButton(Resource.String.go_to_community, (_s, _e) => {
                    // Opens the community page in whatever app handles a VIEW intent.
                    Android.Content.Intent intent = new Android.Content.Intent("android.intent.action.VIEW", Uri.Parse("https://community.example/support-notice"));
                    activity.StartActivity(intent);
                })
                .SetCancelable(false)
                .Create();

            // The choice is saved on any dismiss, from either button, and only while the box is
            // checked.
            dialog.DismissEvent += (_s, _e) => {
                if (checkBox.Checked)
                {
                    // Commit writes synchronously, so the flag is stored before the dialog
                    // finishes closing.
                    pref.Edit().PutBoolean("32bitDialogDoNotShowAgain", true).Commit();
                }
            };

            dialog.Show();
        }
    }

    /// <summary>
    /// Wraps a badge view and its number label. The label is looked up once, in the constructor,
    /// and reused afterwards.
    /// </summary>
    internal class Badge
    {
        private Android.Views.View badge;
        private Android.Widget.TextView textView;

        public Badge(Android.Views.View badge)
        {
            this.badge = badge;
            textView = badge.FindViewById<Android.Widget.TextView>(Resource.Id.badge_number);
        }

        public Android.Views.ViewStates Visibility
        {
            get => badge.Visibility;
            set => badge.Visibility = value;
        }

        public string Text
        {
            get => textView.Text;
            set => textView.Text = value;
        }
    }

}

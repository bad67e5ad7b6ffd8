/*
 * Shows a spinner dialog that cannot be cancelled while a task is awaited, and sets up app-wide
 * services once at startup. The RunOnBackgroundWithDialog overloads turn a resource id into
 * message text, and the string overloads do the work. They build the dialog through
 * CreateProgressDialog and show it only when the context is an activity that is not finishing.
 * They then await the task and dismiss the dialog in a finally block, so a failing task still
 * clears it. InitOnStartUp starts crash and analytics reporting and routes core error tracking to
 * it. It also hands the core library its player accessor, dialog callback and data folder path.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Talvora.Core;
using Talvora.Core.Abstractions;
using Talvora.Core.Player;
using Talvora.Core.Utility;
using Conductor.Util;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Task = System.Threading.Tasks.Task;

namespace Conductor
{
    public static class ActivityHelper
    {
        /// <summary>
        /// Plain static bool with no lock. It is set before any setup work runs, so a later call
        /// returns at once even if that setup threw.
        /// </summary>
        private static bool _initialized;

        #region RunOnBackgroundWithDialog
        public static Task RunOnBackgroundWithDialog(this Context context, Task task)
        {
            // Uses the app's default waiting text.
            return RunOnBackgroundWithDialog(context, task, Resource.String.App_Waiting);
        }

        public static Task RunOnBackgroundWithDialog(this Context context, Task task, int resId)
        {
            // A null context gives the fallback text "Loading"; CreateProgressDialog then returns
            // null for the null context and the task is simply awaited.
            return RunOnBackgroundWithDialog(context, task, context?.GetString(resId) ?? "Loading");
        }

        public static async Task RunOnBackgroundWithDialog(this Context context, Task task, string message)
        {
            // Null when the context is null or the dialog could not be built; the task is then
            // awaited with no UI at all.
            Dialog dialog = CreateProgressDialog(context, message);
            if (dialog == null)
            {
                await task;
                return;
            }

            var activity = context as Activity;

            // A context that is not an activity still gets a dialog object, but it is never shown.
            if (activity != null && !activity.IsFinishing)
                dialog.Show();

            try
            {
                await task;
            }
            finally
            {
                // Checked again after the await, since the activity may have started finishing
                // while the task ran.
                if (activity != null && !activity.IsFinishing)
                    dialog.Dismiss();
            }
        }

        public static Task<T> RunOnBackgroundWithDialog<T>(this Context context, Task<T> task)
        {
            return RunOnBackgroundWithDialog(context, task, Resource.String.App_Waiting);
        }

        public static Task<T> RunOnBackgroundWithDialog<T>(this Context context, Task<T> task, int resId)
        {
            return RunOnBackgroundWithDialog(context, task, context?.GetString(resId) ?? "Loading");
        }

        /// <summary>
        /// Same flow as the non-generic overload, but the task's result is returned, and its
        /// exception propagates after the finally block has run.
        /// </summary>
        public static async Task<T> RunOnBackgroundWithDialog<T>(this Context context, Task<T> task, string message)
        {
            Dialog dialog = CreateProgressDialog(context, message);
            if (dialog == null)
                return await task;

            var activity = context as Activity;

            if (activity != null && !activity.IsFinishing)
                dialog.Show();

            try
            {
                return await task;
            }
            finally
            {
                if (activity != null && !activity.IsFinishing)
                    dialog.Dismiss();
            }
        }

        /// <summary>
        /// Builds, but does not show, a spinner dialog that neither a touch outside nor the back
        /// key can close. Any exception while building yields null, which callers treat as running
        /// without a dialog.
        /// </summary>
        private static Dialog CreateProgressDialog(Context context, string message)
        {
            try
            {
                if (context == null)
                {
                    return null;
                }

                var dialog = new ProgressDialog(context, Resource.Style.App_Dialog_Progress);
                dialog.SetProgressStyle(ProgressDialogStyle.Spinner);
                dialog.SetMessage(message);
                dialog.SetCanceledOnTouchOutside(false);
                dialog.SetCancelable(false);
                return dialog;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion RunOnBackgroundWithDialog


        /// <summary>
        /// Platform.Init is what lets the dialog callback below read Platform.CurrentActivity; the
        /// bundle is passed straight through to Xamarin.Essentials.
        /// </summary>
        public static void InitOnStartUp(Activity activity, Bundle bundle)
        {
            if (_initialized)
                return;

            _initialized = true;

            AppCenter.Start("YOUR_APPCENTER_APP_SECRET",
                            typeof(Analytics),
                            typeof(Crashes));

            // Errors reported through the core's static logger go to crash reporting as handled
            // errors; only the exception and properties are forwarded, not the message.
            IARLogStatic.TrackErrorAction = delegate (string message, Exception ex, System.Collections.Generic.IDictionary<string, string> properties)
            {
                Crashes.TrackError(ex, properties);
            };

            Platform.Init(activity, bundle);
            CrossCurrentActivity.Current.Activity = activity;

            // Lets the core translator look up strings in this app's generated resource class.
            Translator.StringResourceType = typeof(Resource.String);
            // The core library gets the current player and a callback that shows the waiting
            // dialog on the UI thread. The returned task completes only after the wrapped task has
            // been awaited there, and fails as it failed.
            Abstraction.Init(() => TalvoraHelper.CurrentTalvora, delegate (Task task)
            {
                // Read each time the callback runs, not at startup, so the dialog appears on
                // whichever activity is current at that moment.
                Activity currentActivity = Platform.CurrentActivity;
                var tcs = new TaskCompletionSource<bool>();

                // The async lambda is passed as an action, so nothing outside observes its
                // exceptions; they are caught inside and moved into tcs instead.
                currentActivity.RunOnUiThread(async () =>
                {
                    try
                    {
                        await ActivityHelper.RunOnBackgroundWithDialog(currentActivity, task);
                        tcs.TrySetResult(true);
                    }
                    catch (Exception ex)
                    {
                        tcs.TrySetException(ex);
                    }
                });

                return tcs.Task;
            });

            // Evaluated on each call, so it reads the app's private files directory at that time.
            FileSystemUtility.GetDataFolderPath =
                () => Application.Context.FilesDir.AbsolutePath;
        }

    }
}

using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Text;
using Android.Widget;
using Google.Android.Material.TextField;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Conductor.Util
{
    /// <summary>The app's dialogs: a builder, a text field for one, and OK / OK-Cancel dialogs to await.</summary>
    public static class DialogBuilder
    {
        public static AlertDialog.Builder Create(Context context)
        {
            return new AlertDialog.Builder(context);
        }

        /// <summary>
        /// A text field with the hint above it, in a padded layout for SetView. A maxLength of 0
        /// leaves the length free.
        /// </summary>
        public static (LinearLayout layout, EditText editText, TextInputLayout inputLayout) CreateEditor(Context context, int maxLength, string hint, InputTypes inputType)
        {
            var editText = new EditText(context) { InputType = inputType };
            if (maxLength > 0)
            {
                editText.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(maxLength) });
            }

            var inputLayout = new TextInputLayout(context) { Hint = hint };
            inputLayout.AddView(editText);

            var layout = new LinearLayout(context);
            var padding = (int)(20 * context.Resources.DisplayMetrics.Density);
            layout.SetPadding(padding, 0, padding, 0);
            layout.AddView(inputLayout);
            return (layout, editText, inputLayout);
        }

        /// <summary>
        /// Items shown under the message (a builder's own items replace its message). A tap calls
        /// the handler with the item's index; the dialog stays open until the caller closes it.
        /// </summary>
        public static AlertDialog.Builder SetItemsBelowMessage(AlertDialog.Builder builder, string[] items, EventHandler<DialogClickEventArgs> handler)
        {
            var list = new LinearLayout(builder.Context) { Orientation = Orientation.Vertical };
            for (var i = 0; i < items.Length; i++)
            {
                var which = i;
                var item = new TextView(builder.Context) { Text = items[i] };
                item.Click += (s, e) => handler(s, new DialogClickEventArgs(which));
                list.AddView(item);
            }
            return builder.SetView(list);
        }

        /// <summary>Completes when the dialog closes, by OK or otherwise.</summary>
        public static Task ShowOkayDialog(Context context, int titleId, string message)
        {
            var source = new TaskCompletionSource<bool>();
            var dialog = Create(context)
                .SetTitle(titleId)
                .SetMessage(message)
                .SetPositiveButton(Resource.String.ok, (s, e) => { })
                .Show();
            dialog.DismissEvent += (s, e) => source.TrySetResult(true);
            return source.Task;
        }

        public static Task ShowOkayDialog(Context context, int titleId, int messageId)
        {
            return ShowOkayDialog(context, titleId, context.GetString(messageId));
        }

        /// <summary>True on OK; false on Cancel or when the dialog is closed another way.</summary>
        public static Task<bool> ShowOkayCancelDialog(AlertDialog.Builder builder)
        {
            var source = new TaskCompletionSource<bool>();
            var dialog = builder
                .SetPositiveButton(Resource.String.ok, (s, e) => source.TrySetResult(true))
                .SetNegativeButton(Resource.String.cancel, (s, e) => source.TrySetResult(false))
                .Show();
            dialog.DismissEvent += (s, e) => source.TrySetResult(false);
            return source.Task;
        }

        public static Task<bool> ShowOkayCancelDialog(Context context, int titleId, string message)
        {
            return ShowOkayCancelDialog(Create(context).SetTitle(titleId).SetMessage(message));
        }

        public static Task<bool> ShowOkayCancelDialog(Context context, int titleId, int messageId)
        {
            return ShowOkayCancelDialog(context, titleId, context.GetString(messageId));
        }
    }
}

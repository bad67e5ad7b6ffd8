/*
 * Serves as the base for a list of discovered devices in a dialog, rendering each TalvoraInfo in
 * the platform's two-line list item. The first line is the device name; the second lists its IP
 * address and whether it is connected or paired, and both lines use the accent colour for the
 * device that is currently connected. Subclasses supply discovery start and stop and may override
 * the click and long-click hooks; long clicks on the hosting list are routed to OnDialogLongClick.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Talvora.Core;
using Talvora.Core.Abstractions;
using Talvora.Core.Setting;
using Talvora.Core.Utility;
using System.Collections.Generic;
using System.Linq;

namespace Conductor.Adapters
{
    abstract class BrowserAdapter : ArrayAdapter<TalvoraInfo>
    {
        /// <summary>
        /// Shared by all instances and used only to check whether a device name has a saved
        /// pairing.
        /// </summary>
        private static readonly UserSetting settings = UserSetting.Setting;

        private readonly Activity context;

        /// <summary>
        /// Localized labels are read once in the constructor so each row render does not look them
        /// up again.
        /// </summary>
        private readonly string Paired;
        private readonly string Connected;
        private readonly string N_A;

        public BrowserAdapter(Activity context) : base(context, Android.Resource.Layout.SimpleListItem2)
        {
            this.context = context;

            this.Paired = context.GetString(Resource.String.paired);
            this.Connected = context.GetString(Resource.String.connected);
            this.N_A = context.GetString(Resource.String.n_a);
        }

        /// <summary>
        /// Holds a row's two TextViews in the view's Tag, so recycled rows skip FindViewById.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            public TextView Name { get; set; }
            public TextView Detail { get; set; }
        }

        public abstract void StartDiscovery();
        public abstract void StopDiscovery();

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Removing the handler before adding it keeps a single subscription although GetView
            // runs for every row.
            if (parent is AdapterView adapterView)
            {
                adapterView.ItemLongClick -= OnItemLongClick;
                adapterView.ItemLongClick += OnItemLongClick;
            }

            TalvoraInfo talvoraInfo = GetItem(position);
            // Connection is decided by name equality with the current device; with no current
            // device the left side is null and no row counts as connected.
            var connected = (TalvoraHelper.CurrentTalvora?.Name == talvoraInfo.Name);

            var title = talvoraInfo.Name;
            var message = GetMessage(talvoraInfo, connected);

            // A fresh row is inflated only when the list has no recycled view to reuse; recycled
            // views already carry their holder in Tag.
            if (convertView == null)
            {
                convertView = context.LayoutInflater.Inflate(Android.Resource.Layout.SimpleListItem2, null, false);
                convertView.Tag = new ViewHolder
                {
                    Name = convertView.FindViewById<TextView>(Android.Resource.Id.Text1),
                    Detail = convertView.FindViewById<TextView>(Android.Resource.Id.Text2)
                };
            }

            var viewHolder = (ViewHolder)convertView.Tag;
            // Both lines use the same colour, so the connected device stands out as a whole row.
            var textColor = connected ? Colors.AccentColor : Colors.PrimaryTextColor;
            SetTextAndColor(viewHolder.Name, title, textColor);
            SetTextAndColor(viewHolder.Detail, message, textColor);

            return convertView;
        }

        private void OnItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            OnDialogLongClick(sender, e);
        }

        private string GetMessage(TalvoraInfo talvora, bool connected)
        {
            var extendedInfo = new List<string>();

            var ipAddress = talvora.IPAddress;
            extendedInfo.Add($"IP: {(ipAddress ?? N_A)}");
            bool paired = settings.HasConfigForTalvoraName(talvora.Name);

            // A connected device shows only the connected label, even when it is also paired.
            if (connected)
            {
                extendedInfo.Add($"{Connected}");
            }
            else
            {
                if (paired)
                {
                    extendedInfo.Add($"{Paired}");
                }
            }

            return $"({string.Join(", ", extendedInfo)})";
        }

        private void SetTextAndColor(TextView textView, string text, Color color)
        {
            textView.Text = text;
            textView.SetTextColor(color);
        }

        /// <summary>
        /// Left empty here; subclasses override it to act on a tap in the dialog.
        /// </summary>
        public virtual void OnDialogClick(object sender, DialogClickEventArgs e)
        {
        }

        public virtual void OnDialogLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
        }
    }
}

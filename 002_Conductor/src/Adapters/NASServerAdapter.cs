/*
 * Binds a settable list of network storage servers to rows showing name, protocol and address,
 * with a warning when the server is unreachable. Row taps and the close button raise events
 * carrying the row's adapter position.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Talvora.Core.Player.DeviceControl;
using Conductor.ViewHolders;

namespace Conductor.Adapters
{
    /// <summary>
    /// Rows of the player's network storage servers, with a warning on a server the player can't
    /// reach. The events pass the row view as sender.
    /// </summary>
    class NASServerAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// The list can be null, which shows no rows. A new list needs a NotifyDataSetChanged to
        /// appear.
        /// </summary>
        public IList<NASServer> Servers { get; set; }

        public event EventHandler<ClickEventArgs> ItemClick;
        public event EventHandler<ClickEventArgs> RemoveClick;

        public override int ItemCount => Servers?.Count ?? 0;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is NASServerViewHolder viewHolder)
            {
                var server = Servers[position];

                viewHolder.Name.Text = server.Name;
                viewHolder.Protocol.Text = server.Protocol;
                viewHolder.IP.Text = server.IPAddress;
                // The warning shows exactly when IsReachable is false.
                viewHolder.Warning.Visibility = server.IsReachable ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_nas_server, parent, false);
            var viewHolder = new NASServerViewHolder(view);

            var itemView = viewHolder.ItemView;
            // AdapterPosition is read when the tap happens, so it follows rebinding. It is -1 if
            // the row has no position at that moment.
            itemView.Click += (s, e) => ItemClick?.Invoke(itemView, new ClickEventArgs { Position = viewHolder.AdapterPosition });
            viewHolder.Close.Click += (s, e) => RemoveClick?.Invoke(itemView, new ClickEventArgs { Position = viewHolder.AdapterPosition });

            return viewHolder;
        }
    }
}

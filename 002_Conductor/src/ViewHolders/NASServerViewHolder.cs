/*
 * Caches the name, protocol, IP address, warning icon and remove icon views of one NAS server row,
 * so an adapter binding that row sets fields instead of searching the view tree each time.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Conductor.ViewHolders
{
    class NASServerViewHolder : RecyclerView.ViewHolder
    {
        public TextView Name { get; set; }
        public TextView Protocol { get; set; }
        public TextView IP { get; set; }
        public ImageView Warning { get; set; }
        public ImageView Close { get; set; }

        public NASServerViewHolder(View itemView) : base(itemView)
        {
            Name = itemView.FindViewById<TextView>(Resource.Id.textViewName);
            Protocol = itemView.FindViewById<TextView>(Resource.Id.textViewProtocol);
            IP = itemView.FindViewById<TextView>(Resource.Id.textViewIPAddress);
            Warning = itemView.FindViewById<ImageView>(Resource.Id.imageViewWarning);
            Close = itemView.FindViewById<ImageView>(Resource.Id.imageViewNASRemove);
        }
    }
}

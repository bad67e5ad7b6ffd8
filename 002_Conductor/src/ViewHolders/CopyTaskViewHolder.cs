/*
 * Holds the views of one copy task row: a progress bar, a title, the source and target text, and a
 * summary. The adapter looks them up once here and updates them on each bind.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Conductor.ViewHolders
{
    class CopyTaskViewHolder : RecyclerView.ViewHolder 
    {
        public ProgressBar ProgressBar { get; set; }

        public TextView ProgressTitle { get; set; }

        public TextView Source { get; set; }

        public TextView Target { get; set; }

        public TextView Summary { get; set; }
        
        public CopyTaskViewHolder(View view) : base (view) 
        {
            ProgressBar = view.FindViewById<ProgressBar>(Resource.Id.ProgressBar);
            ProgressTitle = view.FindViewById<TextView>(Resource.Id.ProgressTitle);
            Source = view.FindViewById<TextView>(Resource.Id.Source);
            Target = view.FindViewById<TextView>(Resource.Id.Target);
            Summary = view.FindViewById<TextView>(Resource.Id.Summary);
        }
    }
}

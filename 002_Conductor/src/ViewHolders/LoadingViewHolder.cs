/*
 * Holds the progress bar of a loading row, found once when the holder is built.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Conductor.ViewHolders
{
    class LoadingViewHolder : RecyclerView.ViewHolder
    {
        public ProgressBar ProgressBar { get; set; }

        public LoadingViewHolder(View view) : base(view)
        {
            ProgressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBarLoading);
        }
    }
}

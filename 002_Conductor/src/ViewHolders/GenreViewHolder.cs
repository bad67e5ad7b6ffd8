/*
 * Caches a genre row's title, count and image views for an adapter, and toggles whether the count
 * line shows.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Conductor.ViewHolders
{
    class GenreViewHolder : RecyclerView.ViewHolder
    {
        public TextView GenreTitle { get; set; }
        public TextView GenreCount { get; set; }
        public ImageView GenreImage { get; set; }

        public GenreViewHolder(View view) : base(view)
        {
            GenreTitle = view.FindViewById<TextView>(Resource.Id.textViewGenre);
            GenreCount = view.FindViewById<TextView>(Resource.Id.textViewGenreCount);
            GenreImage = view.FindViewById<ImageView>(Resource.Id.imageViewGenre);
        }

        /// <summary>
        /// Gone rather than Invisible, so a hidden count takes no layout space.
        /// </summary>
        public void ShowAlbumAndSongCounts(bool visible)
        {
            GenreCount.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}

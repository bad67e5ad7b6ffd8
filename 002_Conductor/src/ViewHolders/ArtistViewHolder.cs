/*
 * Holds the views of an artist row for a RecyclerView adapter to bind, and lets the caller hide or
 * show the album and song count areas together.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Conductor.ViewHolders
{
    public class ArtistViewHolder : RecyclerView.ViewHolder 
    {
        /// <summary>
        /// These are the containers around the count text views, so hiding them also hides any
        /// labels inside.
        /// </summary>
        private readonly View albumCountView;
        private readonly View songCountView;
        
        public TextView ArtistName { get; set; }
        
        public TextView AlbumCount { get; set; }
        
        public TextView SongCount { get; set; }
        
        public ImageView ArtistCover { get; set; }
        
        public ImageView More { get; set; }
        
        public ArtistViewHolder(View view) : base(view)
        {
            ArtistName = view.FindViewById<TextView>(Resource.Id.ArtistName);
            AlbumCount = view.FindViewById<TextView>(Resource.Id.AlbumCount);
            SongCount = view.FindViewById<TextView>(Resource.Id.SongCount);
            ArtistCover = view.FindViewById<ImageView>(Resource.Id.ArtistCover);
            More = view.FindViewById<ImageView>(Resource.Id.More);

            albumCountView = view.FindViewById (Resource.Id.albumCountView);
            songCountView = view.FindViewById (Resource.Id.songCountView);
        }

        /// <summary>
        /// Gone rather than Invisible, so the hidden containers take no layout space and the row
        /// closes up around them.
        /// </summary>
        public void ShowAlbumAndSongCounts (bool visible)
        {
            ViewStates state = visible ? ViewStates.Visible : ViewStates.Gone;
            albumCountView.Visibility = state;
            songCountView.Visibility = state;
        }
    }
}

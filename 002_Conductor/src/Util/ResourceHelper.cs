using Android.Views;
using Android.Widget;
using Talvora.Core;
using Talvora.Core.Contents.Streaming;

namespace Conductor.Util
{
    /// <summary>The drawables that stand for a service and its states.</summary>
    public static class ResourceHelper
    {
        public static int GetServiceIcon(this ContentType serviceType)
        {
            switch (serviceType)
            {
                case ContentType.Qobuz: return Resource.Drawable.vector_qubuz;
                case ContentType.Tidal: return Resource.Drawable.source_tidal;
                case ContentType.Deezer: return Resource.Drawable.source_deezer;
                case ContentType.Highresaudio: return Resource.Drawable.source_highresaudio;
                case ContentType.InternetRadio: return Resource.Drawable.source_radio;
                case ContentType.ChineseRadio: return Resource.Drawable.source_hires;
                case ContentType.Tunein: return Resource.Drawable.source_tunein;
                case ContentType.Netease: return Resource.Drawable.source_netease;
                case ContentType.Search: return Resource.Drawable.vector_magnifier;
                default: return Resource.Drawable.source_local;
            }
        }

        /// <summary>The heart of a streaming item, filled when it is a favourite.</summary>
        public static int GetStreamingFavoriteIcon(ContentType serviceType, bool isFavorite)
        {
            return isFavorite ? Resource.Drawable.favorite_on : Resource.Drawable.favorite_off;
        }

        /// <summary>Marks an album that is in the user's favourites; the view is hidden for the others.</summary>
        public static void SetExtraImageOf(ImageView view, IStreamingAlbum album)
        {
            if (album != null && album.IsFavorite)
            {
                view.SetImageResource(GetStreamingFavoriteIcon(album.ServiceType, true));
                view.Visibility = ViewStates.Visible;
            }
            else
            {
                view.Visibility = ViewStates.Gone;
            }
        }
    }
}

/*
 * Fills album, background and genre image views through Glide, for streaming tracks by URL and for
 * local songs from the album manager, falling back to bundled drawables. A missing cover gives the
 * front view the next of five placeholder covers and clears a background view. Within one call the
 * front and background views load the same source, the background blurred and the front crossfaded
 * with a placeholder. Shared static counters advance on every default pick.
 */
using System.Threading.Tasks;
using Talvora.Core.Contents;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Data.Services;
using Android.Graphics.Drawables;
using Android.Widget;
using Bumptech.Glide;

namespace Conductor.Util
{
	public static class CoverUtil
    {
        /// <summary>
        /// Its integer value, Front 0 and Back 1, is what FillCoverForLocal passes to
        /// HasImageForAlbumID.
        /// </summary>
        public enum CoverType
        {
            Front,
            Back
        }

        /// <summary>
        /// The counters are shared by all callers and only ever grow, so successive picks walk the
        /// drawable arrays round-robin rather than at random.
        /// </summary>
        static int _coverCounter = 0;
        static int _smallCoverCounter = 0;
        static int _genreImageCounter = 0;
        static readonly int[] _covers = { Resource.Drawable.cover_1, Resource.Drawable.cover_2, Resource.Drawable.cover_3, Resource.Drawable.cover_4, Resource.Drawable.cover_5 };
        static readonly int[] _smallCovers = { Resource.Drawable.cover_art_1, Resource.Drawable.cover_art_2, Resource.Drawable.cover_art_3, Resource.Drawable.cover_art_4, Resource.Drawable.cover_art_5 };
        static readonly int[] _genreImages = { Resource.Drawable.genre_1, Resource.Drawable.genre_2, Resource.Drawable.genre_3, Resource.Drawable.genre_4, Resource.Drawable.genre_5, Resource.Drawable.genre_6, Resource.Drawable.genre_7, Resource.Drawable.genre_8, Resource.Drawable.genre_9, Resource.Drawable.genre_10, Resource.Drawable.genre_11, Resource.Drawable.genre_12, Resource.Drawable.genre_13, Resource.Drawable.genre_14, Resource.Drawable.genre_15, Resource.Drawable.genre_16, Resource.Drawable.genre_17, Resource.Drawable.genre_18, Resource.Drawable.genre_19, Resource.Drawable.genre_20, Resource.Drawable.genre_21, Resource.Drawable.genre_22, Resource.Drawable.genre_23, Resource.Drawable.genre_24, Resource.Drawable.genre_25, Resource.Drawable.genre_26 };

        public static int GetRandomAlbumCover()
        {
            // The modulo matches the five entries; e.g. the seventh call sees counter 6 and
            // returns cover_2.
            return _covers[(_coverCounter++) % 5];
        }

        public static int GetSmallRandomAlbumCover()
        {
            return _smallCovers[(_smallCoverCounter++) % 5];
        }

        public static int GetRandomGenreImage()
        {
            // Walks all 26 genre images in turn.
            return _genreImages[(_genreImageCounter++) % _genreImages.Length];
        }

        /// <summary>
        /// Resolves the URL first, and a null URL shows the defaults; either view may be null and
        /// is then skipped. The small placeholder is asked for only when size is Small.
        /// </summary>
        public static async Task FillCoverForStreaming(IStreamingTrack song, ImageView frontCover = null, ImageView backgroundCover = null, ImageSize size = ImageSize.Medium)
        {
            var coverUrl = await song.GetImageUrlAsync(size);
            if (coverUrl == null)
            {
                SetDefaultAlbumImage(frontCover, backgroundCover);
                return;
            }

            if(frontCover != null)
            {
                GlideUtility.CrossFade(GlideUtility.Placeholder(Glide.With(frontCover).Load(coverUrl), size == ImageSize.Small)).Into(frontCover);
            }

            if(backgroundCover != null)
            {
                GlideUtility.Blur(GlideUtility.CrossFade(Glide.With(backgroundCover).Load(coverUrl))).Into(backgroundCover);
            }
        }

        /// <summary>
        /// Prefers the track's own URL for the size and falls back to its album fetched from the
        /// track's service, returning null when the service, album or URL is missing; an unknown
        /// size throws ArgumentOutOfRangeException.
        /// </summary>
        static async Task<string> GetImageUrlAsync(this IStreamingTrack track, ImageSize size)
        {
            var imageUrl = size switch
            {
                ImageSize.Small => track.ImageUrl,
                ImageSize.Medium => track.ImageUrlForMediumSize,
                ImageSize.Large => track.ImageUrlForLargeSize,
                _ => throw new System.ArgumentOutOfRangeException(nameof(size))
            };

            if (!string.IsNullOrEmpty(imageUrl))
                return imageUrl;

            var service = ServiceManager.it[track.ServiceType];
            if (service == null)
                return null;

            // ConfigureAwait(false) covers only the rest of this method; FillCoverForStreaming's
            // own await resumes in its captured context before touching the views.
            var album = await service.GetAlbumWithIDAsync(track.StreamingAlbumID).ConfigureAwait(false);

            if (album == null)
                return null;

            imageUrl = size switch
            {
                ImageSize.Small => album.ImageUrl,
                ImageSize.Medium => album.ImageUrlForMediumSize,
                ImageSize.Large => album.ImageUrlForLargeSize,
                _ => throw new System.ArgumentOutOfRangeException(nameof(size))
            };

            return string.IsNullOrEmpty(imageUrl) ? null : imageUrl;
        }

        /// <summary>
        /// A missing album manager, or no album for the file path, ends in the defaults.
        /// </summary>
        public static void FillCoverForLocal(IPlayableItem song, ImageView frontCover = null, ImageView backgroundCover = null, CoverType coverType = CoverType.Front)
        {
            var albumManager = TalvoraHelper.CurrentTalvora?.AlbumManager;
            var album = albumManager?.GetAlbumByFilePath(song.ItemPath);

            if (albumManager == null || album == null)
            {
                SetDefaultAlbumImage(frontCover, backgroundCover);
                return;
            }

            // Removes the front view's background drawable once an album is found.
            if (frontCover != null)
                frontCover.Background = null;

            // A stored album image is loaded by its large-size URL, with the front view
            // fit-centered; otherwise back covers fall back to defaults and front covers try the
            // image embedded for the file path.
            if (albumManager.HasImageForAlbumID(album.dbID, (int)coverType))
            {
                var coverUrl = string.Empty;
                if (coverType == CoverType.Front)
                {
                    coverUrl = albumManager.GetLargeSizeFrontCoverURLByAlbumID(album.dbID);
                }
                else if(coverType == CoverType.Back)
                {
                    coverUrl = albumManager.GetLargeSizeBackCoverURLByAlbumID(album.dbID);
                }
                
                if(frontCover != null)
                {
                    GlideUtility.CrossFade(GlideUtility.Placeholder(Glide.With(frontCover).Load(coverUrl), false)).FitCenter().Into(frontCover);
                }

                if(backgroundCover != null)
                {
                    GlideUtility.Blur(GlideUtility.CrossFade(Glide.With(backgroundCover).Load(coverUrl))).Into(backgroundCover);
                }
            }
            else if(coverType == CoverType.Back)
            {
                // Back covers have no file-path fallback, so a missing stored back image means the
                // defaults.
                SetDefaultAlbumImage(frontCover, backgroundCover);
            }
            else
            {
                // Image data read by file path; null means no cover at all, and the defaults are
                // shown.
                var imageData = albumManager.GetImageByFilePath(song.ItemPath);
                if (imageData != null)
                {
                    if (frontCover != null)
                    {
                        GlideUtility.CrossFade(GlideUtility.Placeholder(Glide.With(frontCover).Load(imageData), false)).Into(frontCover);
                    }

                    if(backgroundCover != null)
                    {
                        GlideUtility.Blur(GlideUtility.CrossFade(Glide.With(backgroundCover).Load(imageData))).Into(backgroundCover);
                    }
                }
                else
                {
                    SetDefaultAlbumImage(frontCover, backgroundCover);
                }
            }
        }

        /// <summary>
        /// Unlike the front view, the background never gets a placeholder image; it is only
        /// cleared.
        /// </summary>
        static void SetDefaultAlbumImage(ImageView frontCover, ImageView backCover = null)
        {
            if (frontCover != null)
                frontCover.SetDefaultAlbumImage();

            if (backCover != null)
                GlideUtility.ClearImage(backCover);
        }

        public static void SetDefaultAlbumImage(this ImageView view)
        {
            // The drawable id is boxed as Java.Lang.Integer so Glide loads it as a resource; each
            // call advances the small-cover counter.
            Glide.With(view).Load((Java.Lang.Integer)GetSmallRandomAlbumCover()).Into(view);
        }

        public static void SetDefaultGenreImage(this ImageView view)
        {
            // Boxed like the album default, so Glide treats the id as a drawable resource.
            Glide.With(view).Load((Java.Lang.Integer)GetRandomGenreImage()).Into(view);
        }
        
        /// <summary>
        /// Small and Medium ask the album manager for the song's image, Large for its large front
        /// cover URL; a null manager or result, or any other size, ends with the default cover, or
        /// with a cleared view when blur is set.
        /// </summary>
        public static void SetAlbumImage(this ImageView view, IDatabaseItem song, ImageSize size = ImageSize.Medium, bool blur = false)
        {
            var albumManager = TalvoraHelper.CurrentTalvora?.AlbumManager;

            object coverUrl = size switch
            {
                ImageSize.Small => albumManager?.GetSmallImageBySongId(song.dbID),
                ImageSize.Medium => albumManager?.GetImageBySongId(song.dbID),
                ImageSize.Large => albumManager?.GetLargeSizeFrontCoverURLBySongID(song.dbID),
                _ => null
            };

            if (coverUrl is null)
            {
                if(!blur)
                {
                    view.SetDefaultAlbumImage();
                }
                else
                {
                    GlideUtility.ClearImage(view);
                }
                return;
            }

            // Every found cover crossfades; unblurred loads add a placeholder, the small one for
            // every size but Large, and blurred loads skip the placeholder.
            var requestBuilder = GlideUtility.CrossFade(GlideUtility.Load(Glide.With(view), coverUrl));
            if (!blur)
            {
                GlideUtility.Placeholder(requestBuilder, size != ImageSize.Large);
            }
            else
            {
                GlideUtility.Blur(requestBuilder);
            }

            requestBuilder.Into(view);
        }
    }
}

/*
 * Maps a library view type to the settings key under which that view's sort order is kept.
 */
namespace Talvora.Core.Setting
{
    public static class FieldsForAppConfigExtensions
    {
        /// <summary>The key of a library view's order in the app settings.</summary>
        public static FieldsForAppConfig ToFieldForApp(this EViewType viewType)
        {
            switch (viewType)
            {
                case EViewType.Album: return FieldsForAppConfig.AlbumOrdering;
                case EViewType.Artist: return FieldsForAppConfig.ArtistOrdering;
                case EViewType.Genre: return FieldsForAppConfig.GenreOrdering;
                case EViewType.Composer: return FieldsForAppConfig.ComposerOrdering;
                case EViewType.Conductor: return FieldsForAppConfig.ConductorOrdering;
                // Song views, and any view type not listed above, share SongOrdering.
                default: return FieldsForAppConfig.SongOrdering;
            }
        }
    }
}

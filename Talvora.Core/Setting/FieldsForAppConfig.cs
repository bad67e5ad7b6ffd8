/*
 * Names the keys the app's settings are stored under, including one ordering key per library view,
 * which ToFieldForApp picks.
 */
namespace Talvora.Core.Setting
{
    /// <summary>The keys of the app's settings (AppSettings).</summary>
    public enum FieldsForAppConfig
    {
        ViewType,
        AlbumLayoutType,
        hasVisitedAutomaticSyncDialog,
        shouldAddRelatingSongsToMyLibrary,
        search_recentKeywords_map,
        SongOrdering,
        AlbumOrdering,
        ArtistOrdering,
        GenreOrdering,
        ComposerOrdering,
        ConductorOrdering,
    }
}

/*
 * Stores per-service settings as typed values under enum keys, and maps each view type to the key
 * under which its order is kept.
 */
using System.Collections.Generic;

namespace Talvora.Core.Data.Services
{
    /// <summary>The settings kept per streaming service (the order chosen for each of its views).</summary>
    public class ServiceSettings
    {
        /// <summary>
        /// Guarded by a lock on itself, so Get and Set can be called from different threads.
        /// </summary>
        private readonly Dictionary<FieldsForService, object> _values = new Dictionary<FieldsForService, object>();

        public T Get<T>(FieldsForService key, T defaultValue)
        {
            // Returns defaultValue when the key was never set. A value stored as another type
            // makes the cast throw InvalidCastException.
            lock (_values)
                return _values.TryGetValue(key, out var value) ? (T)value : defaultValue;
        }

        public void Set<T>(FieldsForService key, T value)
        {
            lock (_values)
                _values[key] = value;
        }
    }

    public enum FieldsForService
    {
        SongOrdering,
        AlbumOrdering,
        ArtistOrdering,
        PlaylistOrdering,
        GenreOrdering,
    }

    public static class ServiceSettingsExtensions
    {
        /// <summary>The key of a streaming view's order in IStreamingService.Settings.</summary>
        public static FieldsForService ToFieldForService(this EViewType viewType)
        {
            switch (viewType)
            {
                case EViewType.Album: return FieldsForService.AlbumOrdering;
                case EViewType.Artist: return FieldsForService.ArtistOrdering;
                case EViewType.Playlist: return FieldsForService.PlaylistOrdering;
                case EViewType.Genre: return FieldsForService.GenreOrdering;
                // Song and every view not listed, such as Composer, share SongOrdering.
                default: return FieldsForService.SongOrdering;
            }
        }
    }
}

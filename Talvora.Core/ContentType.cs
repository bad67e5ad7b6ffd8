using System;
using System.Collections.Generic;
using System.Linq;
using Talvora.Core.Contents.Streaming;

namespace Talvora.Core
{
    /// <summary>
    /// Where content comes from: the player's own library or a streaming service. The callers name
    /// some values several ways; those names are aliases of one value.
    /// </summary>
    public enum ContentType
    {
        /// <summary>Nothing chosen (the service popup closed without a choice).</summary>
        None = -1,
        AppDownLoad = None,
        Unknown = None,

        /// <summary>The player's own library; the default value.</summary>
        Local = 0,
        LocalContents = Local,
        Music = Local,

        Qobuz,
        Tidal,
        TIDAL = Tidal,
        Deezer,
        Highresaudio,
        Apple,
        Spotify,
        InternetRadio,
        ChineseRadio,
        Tunein,
        Netease,

        /// <summary>A track of a radio station: it has no artist or album to go to.</summary>
        RadioStation,
        /// <summary>An artist listed in a favourites category.</summary>
        FavoritesCategory,
        SearchResults,
        Search = SearchResults,
    }

    public static class ContentTypeExtensions
    {
        /// <summary>The streaming services, in menu order, with the prefix of their item paths.</summary>
        internal static readonly IReadOnlyList<(ContentType Type, string Prefix)> Services = new[]
        {
            (ContentType.Qobuz, "qobuz"),
            (ContentType.Tidal, "tidal"),
            (ContentType.Deezer, "deezer"),
            (ContentType.Highresaudio, "highresaudio"),
            (ContentType.Apple, "apple"),
            (ContentType.InternetRadio, "internetradio"),
            (ContentType.ChineseRadio, "chineseradio"),
            (ContentType.Tunein, "tunein"),
            (ContentType.Netease, "netease"),
        };

        public static string GetName(this ContentType type)
        {
            switch (type)
            {
                case ContentType.Local: return "Music Library";
                case ContentType.Qobuz: return "Qobuz";
                case ContentType.Tidal: return "TIDAL";
                case ContentType.Deezer: return "Deezer";
                case ContentType.Highresaudio: return "HIGHRESAUDIO";
                case ContentType.Apple: return "Apple Music";
                case ContentType.Spotify: return "Spotify";
                case ContentType.InternetRadio: return "Internet Radio";
                case ContentType.ChineseRadio: return "Chinese Radio";
                case ContentType.Tunein: return "TuneIn";
                case ContentType.Netease: return "NetEase Cloud Music";
                case ContentType.RadioStation: return "Radio";
                case ContentType.FavoritesCategory: return "Favorites";
                case ContentType.SearchResults: return "Search Results";
                default: return string.Empty;
            }
        }

        public static StreamingServiceFeatures GetCapability(this ContentType type)
        {
            switch (type)
            {
                case ContentType.Local:
                case ContentType.Qobuz:
                case ContentType.Deezer:
                case ContentType.Highresaudio:
                case ContentType.Apple:
                    return StreamingServiceFeatures.HasAlbumArtist;
                case ContentType.Tidal:
                    return StreamingServiceFeatures.HasAlbumArtist | StreamingServiceFeatures.HasRadioStation;
                default:
                    return StreamingServiceFeatures.None;
            }
        }

        /// <summary>The service an item path belongs to ("tidal://track/12"); Local for a file on the player.</summary>
        public static ContentType ServiceForPrefix(this string itemPath)
        {
            var separator = itemPath?.IndexOf("://", StringComparison.Ordinal) ?? -1;
            if (separator < 0)
                return ContentType.Local;
            var prefix = itemPath.Substring(0, separator);
            return Services.FirstOrDefault(s => s.Prefix == prefix).Type;
        }

        internal static string Prefix(this ContentType type) => Services.FirstOrDefault(s => s.Type == type).Prefix;
    }
}

namespace Talvora.Core.Contents.Streaming
{
    /// <summary>Anything the player can play: a library song, a file, a service's track.</summary>
    public interface IPlayableItem
    {
        string Title { get; }
        string ArtistName { get; }
        string AlbumTitle { get; }
        /// <summary>The file's format, e.g. "FLAC", "DSF".</summary>
        string ContainerFormat { get; }
        /// <summary>Bits per sample; for DSD the DSD rate (64, 128, ...); 0 when unknown.</summary>
        int BitWidth { get; }
        /// <summary>kbps.</summary>
        int Bitrate { get; }
        long FileSize { get; }
        /// <summary>The file's full path on the player.</summary>
        string ItemPath { get; }
        /// <summary>Music for the library's songs; for a file, the service its path names (Local for one on the player's disks).</summary>
        ContentType ServiceType { get; }
        /// <summary>The cover's bytes, or its URL, or null.</summary>
        object FrontCover { get; }
    }
}

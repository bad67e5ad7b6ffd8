using System.Collections.Generic;
using System.Linq;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Player;

namespace Talvora.Core.Contents
{
    /// <summary>The songs of the folder a file browser is in, to play or to add to a playlist.</summary>
    public class PlayableFolder
    {
        public PlayableFolder(IFileBrowser fileBrowser)
        {
            Path = ((FileBrowser)fileBrowser).CurrentPath;
            PlayableFilePaths = fileBrowser.GetAllItems().Where(item => item.IsSong).Select(fileBrowser.GetFullPath).ToList();
        }

        /// <summary>The folder's full path on the player.</summary>
        public string Path { get; }
        public IReadOnlyList<string> PlayableFilePaths { get; }
    }

    /// <summary>A file on the player's disks, played by its path.</summary>
    public class PlayableFile : IPlayableItem
    {
        public PlayableFile(string path)
        {
            ItemPath = path;
        }

        public string ItemPath { get; }
        public ContentType ServiceType => ItemPath.ServiceForPrefix();
        public string Title => System.IO.Path.GetFileNameWithoutExtension(ItemPath);
        public string ContainerFormat => System.IO.Path.GetExtension(ItemPath).TrimStart('.').ToUpperInvariant();
        public string ArtistName => null;
        public string AlbumTitle => null;
        public int BitWidth => 0;
        public int Bitrate => 0;
        public long FileSize => 0;
        public object FrontCover => null;
    }
}

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talvora.Core
{
    /// <summary>
    /// Walks the folders of the player's disks, one folder at a time; each move asks the player.
    /// The moves answer false, and leave the browser where it was, when the folder isn't there.
    /// </summary>
    public interface IFileBrowser
    {
        /// <summary>The current folder's entries: its folders, then its songs.</summary>
        IEnumerable<IFolderUIItem> Folders { get; }

        IList<IFolderUIItem> GetAllItems();
        /// <summary>At the root, the entries are the player's disks.</summary>
        bool IsRootFolder();
        /// <summary>True while a move is asking the player.</summary>
        bool IsWorking();
        /// <summary>True when some entry is checked, to be copied.</summary>
        bool IsCopyEnabled();
        string GetCurrentFolderName();
        /// <summary>An entry's full path on the player.</summary>
        string GetFullPath(IFolderUIItem item);

        Task<bool> MoveToRoot();
        Task<bool> EnterTo(string name);
        Task<bool> GoUp();
        /// <summary>Moves to the folder that holds this path.</summary>
        Task<bool> MoveToContainerFolder(string path);
        /// <summary>Lists the current folder again.</summary>
        Task<bool> Refresh();
        /// <summary>Creates a folder in the current one; false when the player refuses.</summary>
        Task<bool> CreateFolder(string name);
    }

    public interface IFolderUIItem
    {
        string Name { get; }
        bool IsFolder { get; }
        bool IsSong { get; }
        /// <summary>Picked in the list (to be copied, or as the copy's target).</summary>
        bool Checked { get; set; }
    }
}

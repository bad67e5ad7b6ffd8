/*
 * Browses the player's folder tree one folder at a time. Every move computes a target path and
 * lists it, and only a successful listing replaces the shown items and the current path. Paths are
 * slash-separated from the root "/", and each listing puts folders before files, all unchecked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Talvora.Core.Player
{
    /// <summary>IFileBrowser over the player's folders.list and folders.create requests.</summary>
    internal sealed class FileBrowser : IFileBrowser
    {
        private const string Root = "/";
        private readonly TalvoraClient _client;
        private IList<IFolderUIItem> _items = new List<IFolderUIItem>();
        /// <summary>
        /// Counts listings in flight. Interlocked keeps overlapping calls counted correctly, and
        /// IsWorking is true while any of them runs.
        /// </summary>
        private int _working;

        public FileBrowser(TalvoraClient client)
        {
            _client = client;
        }

        internal string CurrentPath { get; private set; } = Root;

        public IEnumerable<IFolderUIItem> Folders => _items;
        public IList<IFolderUIItem> GetAllItems() => _items;
        public bool IsRootFolder() => CurrentPath == Root;
        public bool IsWorking() => _working > 0;
        public bool IsCopyEnabled() => _items.Any(item => item.Checked);
        /// <summary>
        /// Takes the part after the last slash: "/a/b" gives "b".
        /// </summary>
        public string GetCurrentFolderName() => IsRootFolder() ? Root : CurrentPath.Substring(CurrentPath.LastIndexOf('/') + 1);
        public string GetFullPath(IFolderUIItem item) => Combine(CurrentPath, item.Name);

        public Task<bool> MoveToRoot() => ListAsync(Root);
        public Task<bool> EnterTo(string name) => ListAsync(Combine(CurrentPath, name));
        public Task<bool> GoUp() => ListAsync(Parent(CurrentPath));
        public Task<bool> MoveToContainerFolder(string path) => ListAsync(Parent(path));
        public Task<bool> Refresh() => ListAsync(CurrentPath);

        public async Task<bool> CreateFolder(string name)
        {
            try
            {
                // Creates the folder inside the current folder but doesn't relist it, so call
                // Refresh to see it. Only a TalvoraRequestException gives false; other exceptions
                // propagate.
                await _client.RequestAsync("folders.create", new { path = CurrentPath, name }).ConfigureAwait(false);
                return true;
            }
            catch (TalvoraRequestException)
            {
                return false;
            }
        }

        private async Task<bool> ListAsync(string path)
        {
            Interlocked.Increment(ref _working);
            try
            {
                var answer = await _client.RequestAsync("folders.list", new { path }).ConfigureAwait(false);
                _items = answer["folders"].Select(name => (IFolderUIItem)new FolderItem((string)name, true))
                    .Concat(answer["files"].Select(name => new FolderItem((string)name, false)))
                    .ToList();
                // Set only after the items, and never on failure, so a failed move leaves both the
                // path and the items as they were.
                CurrentPath = path;
                return true;
            }
            catch (TalvoraRequestException)
            {
                return false;
            }
            finally
            {
                Interlocked.Decrement(ref _working);
            }
        }

        /// <summary>
        /// Avoids a double slash at the root: ("/", "a") gives "/a", and ("/a", "b") gives "/a/b".
        /// </summary>
        private static string Combine(string folder, string name) => folder == Root ? Root + name : folder + "/" + name;

        private static string Parent(string path)
        {
            // A trailing slash is ignored when finding the cut: "/a/b/" and "/a/b" both give "/a".
            // "/a" gives the root because its only slash is at index 0.
            var slash = path.TrimEnd('/').LastIndexOf('/');
            return slash <= 0 ? Root : path.Substring(0, slash);
        }

        private sealed class FolderItem : IFolderUIItem
        {
            public FolderItem(string name, bool isFolder)
            {
                Name = name;
                IsFolder = isFolder;
            }

            public string Name { get; }
            public bool IsFolder { get; }
            public bool IsSong => !IsFolder;
            /// <summary>
            /// Checked is lost on every listing, because each listing makes new items.
            /// </summary>
            public bool Checked { get; set; }
        }
    }
}

// Stand-in for the player device: its library scanner. A clean scan builds the library again from
// the files on its disks (the songs it holds): albums left without songs go. Whenever the files on
// its disks change (format, USB copy, clone, copy jobs, scan), it tells the connected phones that
// the database was updated.
using Newtonsoft.Json.Linq;

namespace TalvoraDevice
{
    public sealed partial class Player
    {
        public const string DatabaseUpdatedEvent = "database.updated";

        [Request("scanner.clean")]
        private object ScannerClean(Session session, JObject p)
        {
            lock (Gate)
                LibraryChanged();
            return null;
        }

        /// <summary>Drops the albums left without songs and tells the phones; call under Gate.</summary>
        private void LibraryChanged()
        {
            Albums.RemoveAll(a => !Songs.Exists(s => s.Album == a.Id));
            Push(DatabaseUpdatedEvent, new { });
        }
    }
}

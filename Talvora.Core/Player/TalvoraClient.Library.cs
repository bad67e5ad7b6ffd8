/*
 * Downloads the player's library database over HTTP when the phone connects, and again on each
 * "database.updated" event, then opens it and refreshes the file browser. OpenLibrary subscribes
 * to the connection's events and starts the first download without waiting for it.
 * OpenDatabaseAsync streams the file into memory, reporting progress as it goes, parses it with
 * LibraryData.Parse and hands the result to the shared LibraryDatabase. A failed download or parse
 * raises OnDatabaseOpened with false and does not open new data. Success raises OnDatabaseUpdated,
 * but only for a change the player announced, then OnDatabaseOpened with true.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talvora.Core.Contents;
using Talvora.Core.Data.DB;

namespace Talvora.Core.Player
{
    internal sealed partial class TalvoraClient
    {
        /// <summary>The database's file on the player's file port.</summary>
        private const string DatabaseFile = "library.json";

        private readonly LibraryDatabase _database = new LibraryDatabase();
        private FileBrowser _fileBrowser;

        public ILibraryDatabase Database => _database;
        public ILibrary Managers => _database.Library;
        /// <summary>
        /// Each manager is null whenever _database.Library is null, through the ?. on Library.
        /// </summary>
        public ISongManager SongManager => _database.Library?.Songs;
        public IAlbumManager AlbumManager => _database.Library?.Albums;
        public IArtistManager ArtistManager => _database.Library?.Artists;
        public IComposerManager ComposerManager => _database.Library?.Composers;
        public IConductorManager ConductorManager => _database.Library?.Conductors;
        public IGenreManager GenreManager => _database.Library?.Genres;
        /// <summary>
        /// Created on first use and kept; CreateFileBrowser gives a separate browser on each call.
        /// </summary>
        public IFileBrowser FileBrowser => _fileBrowser ??= new FileBrowser(this);

        public event EventHandler<DatabaseDownloadingEventArgs> OnDBDownloadStarted;
        /// <summary>
        /// Carries the file name, the bytes received so far and the total length, which is -1 when
        /// unknown.
        /// </summary>
        public event EventHandler<Tuple<string, long, long>> OnDBDownloadProgress;
        public event EventHandler<bool> OnDatabaseOpened;
        public event EventHandler<DatabaseUpdatedEventArgs> OnDatabaseUpdated;

        public IFileBrowser CreateFileBrowser() => new FileBrowser(this);

        /// <summary>
        /// Called when the phone has connected: downloads the database, and again each time the
        /// player says its library changed. The events come after ConnectAsync has returned: the
        /// first one waits for the player's answer.
        /// </summary>
        private void OpenLibrary()
        {
            // Removing first keeps the handler attached only once if OpenLibrary runs again;
            // otherwise each "database.updated" would start several downloads.
            EventReceived -= OnLibraryEvent;
            EventReceived += OnLibraryEvent;
            // Not awaited, so the caller goes on while the download runs; its outcome is reported
            // only through the events.
            _ = OpenDatabaseAsync(false);
        }

        private void OnLibraryEvent(string name, JObject data)
        {
            if (name == "database.updated")
                _ = OpenDatabaseAsync(true);
        }

        private async Task OpenDatabaseAsync(bool updated)
        {
            try
            {
                // ResponseHeadersRead returns once the headers arrive, so the body can be read
                // piece by piece below and progress reported.
                using var response = await Http.GetAsync("db/" + DatabaseFile, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                OnDBDownloadStarted?.Invoke(this, new DatabaseDownloadingEventArgs());
                // -1 stands for an unknown length when the response has no Content-Length header.
                var total = response.Content.Headers.ContentLength ?? -1;
                using var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                using var body = new MemoryStream();
                var buffer = new byte[4096];
                int read;
                while ((read = await stream.ReadAsync(buffer).ConfigureAwait(false)) > 0)
                {
                    body.Write(buffer, 0, read);
                    // Reports the running total; for a 10000-byte file whose reads each fill the
                    // buffer, this gives 4096, 8192, then 10000.
                    OnDBDownloadProgress?.Invoke(this, Tuple.Create(DatabaseFile, body.Length, total));
                }
                // The whole body is decoded as UTF-8 before parsing; a JsonException from the
                // parse is caught below in the same way as a network failure.
                _database.Open(LibraryData.Parse(Encoding.UTF8.GetString(body.ToArray()), this));
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is IOException || ex is JsonException)
            {
                // Only these failures are caught; the file browser isn't refreshed and listeners
                // hear false.
                OnDatabaseOpened?.Invoke(this, false);
                return;
            }
            // Reached only after a successful open; the FileBrowser property creates the shared
            // browser if none exists yet.
            await FileBrowser.Refresh().ConfigureAwait(false);
            if (updated)
                OnDatabaseUpdated?.Invoke(this, new DatabaseUpdatedEventArgs());
            OnDatabaseOpened?.Invoke(this, true);
        }
    }
}

using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Talvora.Core.Data.Services;
using Talvora.Core.Setting;

namespace Talvora.Core.Player
{
    /// <summary>
    /// The player behind ITalvora: a control connection (TalvoraConnection) opened on first use
    /// and HTTP to its second port for files. Each part of the core adds its members in a file of
    /// its own (TalvoraClient.*.cs).
    /// </summary>
    internal sealed partial class TalvoraClient : ITalvora
    {
        private readonly SemaphoreSlim _openLock = new SemaphoreSlim(1, 1);
        private TalvoraConnection _connection;
        private bool _connected;

        internal TalvoraClient(string name, string ipAddress, int port, int httpPort)
        {
            Name = name;
            ConnectionInfo = new ConnectionInfo(ipAddress, port, httpPort);
            Http = new HttpClient { BaseAddress = new Uri($"http://{ipAddress}:{httpPort}/") };
        }

        public string Name { get; private set; }
        public ConnectionInfo ConnectionInfo { get; }
        public Model Model { get; private set; }
        public Version SystemSoftwareVersion { get; private set; }

        /// <summary>HTTP to the player's file port (library database, covers, lyrics).</summary>
        internal HttpClient Http { get; }

        public event EventHandler Disconnected;

        /// <summary>Raised for each event the player pushes: its name and its data.</summary>
        internal event Action<string, JObject> EventReceived;

        /// <summary>Sends a request, opening the control connection first if needed.</summary>
        internal async Task<JToken> RequestAsync(string method, object parameters = null)
        {
            var connection = await OpenAsync().ConfigureAwait(false);
            return await connection.RequestAsync(method, parameters).ConfigureAwait(false);
        }

        internal async Task<T> RequestAsync<T>(string method, object parameters = null) =>
            (await RequestAsync(method, parameters).ConfigureAwait(false)).ToObject<T>();

        private async Task<TalvoraConnection> OpenAsync()
        {
            await _openLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (_connection == null || !_connection.IsOpen)
                {
                    var connection = await TalvoraConnection.OpenAsync(ConnectionInfo.IPV4Address, ConnectionInfo.Port).ConfigureAwait(false);
                    connection.EventReceived += (name, data) => EventReceived?.Invoke(name, data);
                    connection.Closed += OnConnectionClosed;
                    _connection = connection;
                }
                return _connection;
            }
            finally
            {
                _openLock.Release();
            }
        }

        private void OnConnectionClosed(bool byUser)
        {
            var wasConnected = _connected;
            _connected = false;
            if (wasConnected && !byUser)
                Disconnected?.Invoke(this, EventArgs.Empty);
        }

        public async Task LoadInformationAsync()
        {
            var info = await RequestAsync("info").ConfigureAwait(false);
            Name = (string)info["name"];
            Model = Enum.TryParse((string)info["model"], out Model model) ? model : default;
            SystemSoftwareVersion = Version.TryParse(((string)info["version"])?.TrimStart('v'), out var version) ? version : null;
        }

        public async Task<bool> ConnectAsync(string ssid)
        {
            try
            {
                await RequestAsync("connect", new { phone = UserSetting.Setting.PhoneId }).ConfigureAwait(false);
                await LoadInformationAsync().ConfigureAwait(false);
                await LoadPlaybackAsync().ConfigureAwait(false);
                await ServiceManager.it.FollowAsync(this).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is TalvoraRequestException || ex is System.IO.IOException || ex is System.Net.Sockets.SocketException || ex is TimeoutException)
            {
                return false;
            }
            _connected = true;
            if (Remember)
                UserSetting.Setting.SetLastConnected(ssid, Name, ConnectionInfo);
            OpenLibrary();
            return true;
        }

        public bool IsConnected() => _connected && _connection != null && _connection.IsOpen;

        /// <summary>Closes the connection once a logout of every service under way, which needs it, has ended (however it ended).</summary>
        public async Task DisconnectAsync()
        {
            await Task.WhenAny(ServiceManager.it.LoggingOut).ConfigureAwait(false);
            _connected = false;
            _connection?.Close();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Talvora.Core.Abstractions;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Player;

namespace Talvora.Core.Data.Services
{
    /// <summary>
    /// The streaming services of the connected player, which holds the accounts. It follows the
    /// current player (Abstraction.Init's): on a new one it reads which services are logged in,
    /// and then keeps up with the logins the player pushes ("streaming.account").
    /// </summary>
    public sealed class ServiceManager : IStreamingServiceManager
    {
        /// <summary>The title of the account's own playlists.</summary>
        public const string MyPlaylist = "My Playlists";

        private readonly object _gate = new object();
        private readonly IReadOnlyList<StreamingService> _services =
            ContentTypeExtensions.Services.Select(s => new StreamingService(s.Type)).ToList();
        private TalvoraClient _player;
        private Task _accountsRead = Task.CompletedTask;
        private Task _loggingOut = Task.CompletedTask;

        private ServiceManager()
        {
        }

        public static ServiceManager it { get; } = new ServiceManager();

        /// <summary>The service browsed; null while browsing the player's own library.</summary>
        public IStreamingService CurrentService { get; private set; }

        /// <summary>The service browsed changed; null for the player's own library. May be raised off the UI thread.</summary>
        public event Action<IStreamingService> CurrentServiceChanged;
        public event Action<IStreamingService> ServiceLoginStatusChanged;
        public event Action<IStreamingService, IStreamingFavoritable, bool> FavoriteItemStatusChanged;
        /// <summary>One of the account's own playlists was created (true) or deleted (false).</summary>
        public event Action<IStreamingService, IStreamingPlaylist, bool> MyPlaylistCreatedOrDeleted;

        /// <summary>The service of this type; null for the player's own library and other non-services.</summary>
        public IStreamingService this[ContentType type] => _services.FirstOrDefault(s => s.ServiceType == type);

        public void SelectService(ContentType type)
        {
            CurrentService = this[type];
            CurrentServiceChanged?.Invoke(CurrentService);
        }

        public IEnumerable<IStreamingService> LoggedInServices()
        {
            Follow();
            return _services.Where(s => s.IsLoggedIn).ToList();
        }

        internal bool IsLoggedIn(ContentType type)
        {
            Follow();
            return _services.Any(s => s.ServiceType == type && s.IsLoggedIn);
        }

        /// <summary>Logs the player's account for a service in; false for a wrong user or password.</summary>
        public async Task<bool> LoginAsync(ContentType type, string userName, string password)
        {
            var service = (StreamingService)this[type];
            JToken account;
            try
            {
                account = await service.RequestAsync("streaming.login", new JObject { ["user"] = userName, ["password"] = password }).ConfigureAwait(false);
            }
            catch (TalvoraRequestException)
            {
                return false;
            }
            SetAccount(service, (JObject)account);
            return true;
        }

        /// <summary>Logs a service out; browsing it goes back to the player's own library.</summary>
        public async Task LogoutAsync(ContentType type)
        {
            var service = (StreamingService)this[type];
            await service.RequestAsync("streaming.logout", new JObject()).ConfigureAwait(false);
            SetAccount(service, null);
        }

        /// <summary>Logs every service out; a disconnect meanwhile waits for it (LoggingOut).</summary>
        public Task LogoutAllAsync() => _loggingOut = LogoutEachAsync();

        /// <summary>The logout of every service under way, or a completed task.</summary>
        internal Task LoggingOut => _loggingOut;

        private async Task LogoutEachAsync()
        {
            foreach (var service in LoggedInServices())
                await LogoutAsync(service.ServiceType).ConfigureAwait(false);
        }

        /// <summary>The player connecting: when it is the current one, its logged-in services are read.</summary>
        internal Task FollowAsync(TalvoraClient connecting) => Follow() == connecting ? _accountsRead : Task.CompletedTask;

        internal async Task<JToken> RequestAsync(string method, JObject parameters)
        {
            var player = Follow();
            await _accountsRead.ConfigureAwait(false);
            return await player.RequestAsync(method, parameters).ConfigureAwait(false);
        }

        /// <summary>A queue entry the player describes as a service's track, or null.</summary>
        internal IPlayableItem TrackOf(JObject entry) =>
            (string)entry["kind"] == "track" ? (IPlayableItem)((StreamingService)this[((string)entry["path"]).ServiceForPrefix()]).CreateItem(entry) : null;

        internal void OnFavoriteChanged(IStreamingService service, IStreamingFavoritable item, bool favorite) =>
            FavoriteItemStatusChanged?.Invoke(service, item, favorite);

        internal void OnMyPlaylistChanged(IStreamingService service, IStreamingPlaylist playlist, bool created) =>
            MyPlaylistCreatedOrDeleted?.Invoke(service, playlist, created);

        /// <summary>The current player; on a new one, forgets the accounts and reads them from it.</summary>
        private TalvoraClient Follow()
        {
            var player = Abstraction.GetCurrentTalvora?.Invoke() as TalvoraClient;
            List<StreamingService> loggedOut;
            lock (_gate)
            {
                if (player == _player)
                    return player;
                if (_player != null)
                    _player.EventReceived -= OnEventReceived;
                _player = player;
                loggedOut = _services.Where(s => s.SetAccount(null)).ToList();
                if (player != null)
                {
                    player.EventReceived += OnEventReceived;
                    _accountsRead = ReadAccountsAsync(player);
                }
            }
            loggedOut.ForEach(OnLoginStatusChanged);
            return player;
        }

        private async Task ReadAccountsAsync(TalvoraClient player)
        {
            var accounts = await player.RequestAsync("streaming.accounts").ConfigureAwait(false);
            foreach (var service in _services)
                SetAccount(service, (JObject)accounts.FirstOrDefault(a => (string)a["service"] == service.ServiceType.Prefix()));
        }

        private void OnEventReceived(string name, JObject data)
        {
            if (name != "streaming.account")
                return;
            var service = _services.FirstOrDefault(s => s.ServiceType.Prefix() == (string)data["service"]);
            if (service != null)
                SetAccount(service, data["account"] as JObject);
        }

        private void SetAccount(StreamingService service, JObject account)
        {
            bool changed;
            lock (_gate)
                changed = service.SetAccount(account);
            if (changed)
                OnLoginStatusChanged(service);
        }

        private void OnLoginStatusChanged(StreamingService service)
        {
            ServiceLoginStatusChanged?.Invoke(service);
            if (!service.IsLoggedIn && CurrentService == service)
                SelectService(ContentType.Local);
        }
    }
}

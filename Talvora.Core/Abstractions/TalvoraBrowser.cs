/*
 * Finds players on the local network and turns a remembered or discovered player into something to
 * connect to. A single AnyoungTalvoraBrowser is shared through Current, and both its background
 * discovery loop and any one-off search go through SearchAsync, whose semaphore runs one round at
 * a time. New players are reported as the wrapped browser raises them. Lost ones are reported by
 * comparing each round's names with those of the round before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Anyoung;
using Talvora.Core.Player;
using Talvora.Core.Setting;

namespace Talvora.Core.Abstractions
{
    public static class TalvoraBrowser
    {
        /// <summary>The one discovery browser the app shares.</summary>
        public static ITalvoraInfoBrowser Current { get; } = new AnyoungTalvoraBrowser();

        /// <summary>The player this phone last connected to on this Wi-Fi, or null for none.</summary>
        public static Task<ITalvora> GetLastConnectedTalvoraAsync(string ssid)
        {
            var last = UserSetting.Setting.GetLastConnected(ssid);
            // The client is built from the stored name, address and both ports; nothing is
            // contacted here, so the task is already complete.
            return Task.FromResult<ITalvora>(last == null ? null : new TalvoraClient(last.Name, last.ConnectionInfo.IPV4Address, last.ConnectionInfo.Port, last.ConnectionInfo.HttpPort));
        }

        /// <summary>Searches once for a player of this name; null when none answers.</summary>
        public static async Task<ITalvoraEndPoint> ResolveAutomaticallyAsync(ITalvoraInfoBrowser browser, string name)
        {
            // The cast requires the AnyoungTalvoraBrowser that Current holds. A failed round gives
            // null, which falls through to a null result.
            var found = await ((AnyoungTalvoraBrowser)browser).SearchAsync().ConfigureAwait(false);
            // The first exact, case-sensitive name match wins.
            var talvora = found?.FirstOrDefault(t => t.Name == name);
            return talvora == null ? null : await talvora.ResolveAsync(browser).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Discovery by Anyoung's search rounds, one after another until StopDiscovery. Each round
    /// binds UDP 15113, so rounds never overlap, whoever asks for them.
    /// </summary>
    internal sealed class AnyoungTalvoraBrowser : ITalvoraInfoBrowser
    {
        private readonly AnyoungBrowser _browser = new AnyoungBrowser();
        private readonly SemaphoreSlim _round = new SemaphoreSlim(1, 1);
        private CancellationTokenSource _discovery;

        public AnyoungTalvoraBrowser()
        {
            // Every player the wrapped browser reports is passed on at once as a TalvoraInfo, with
            // this wrapper as sender.
            _browser.TalvoraFound += (sender, e) => TalvoraFound?.Invoke(this, TalvoraInfo.From(e.Talvora));
        }

        public event EventHandler<TalvoraInfo> TalvoraFound;
        public event EventHandler<TalvoraInfo> TalvoraLost;

        public void StartDiscovery()
        {
            // A second Start while discovery runs does nothing, so there is only one loop per
            // Start/Stop pair.
            if (_discovery != null)
                return;
            _discovery = new CancellationTokenSource();
            // The task is not awaited; the loop runs on its own until its token is cancelled.
            _ = DiscoverAsync(_discovery.Token);
        }

        public void StopDiscovery()
        {
            // Cancelling stops the loop only between rounds: a round already running finishes, and
            // the check after it keeps that round from reporting anything. Clearing the field lets
            // the next StartDiscovery begin a new loop.
            _discovery?.Cancel();
            _discovery = null;
        }

        private async Task DiscoverAsync(CancellationToken stop)
        {
            IReadOnlyList<TalvoraInfo> seen = new List<TalvoraInfo>();
            while (!stop.IsCancellationRequested)
            {
                var found = await SearchAsync().ConfigureAwait(false);
                if (found == null)
                {
                    // A failed round keeps the old list, so no player is reported lost because of
                    // it; the loop waits a second and tries again.
                    await Task.Delay(1000).ConfigureAwait(false);
                    continue;
                }
                if (stop.IsCancellationRequested)
                    break;
                // Players are matched by name. If the last round saw A and B and this one sees B
                // and C, only A is reported lost.
                foreach (var lost in seen.Where(s => found.All(f => f.Name != s.Name)))
                    TalvoraLost?.Invoke(this, lost);
                seen = found;
            }
        }

        /// <summary>One search round, after any round running now; null when it fails.</summary>
        internal async Task<IReadOnlyList<TalvoraInfo>> SearchAsync()
        {
            // Waits for any round already running, whether it came from the loop or from
            // ResolveAutomaticallyAsync.
            await _round.WaitAsync().ConfigureAwait(false);
            try
            {
                return (await _browser.SearchAsync().ConfigureAwait(false)).Select(TalvoraInfo.From).ToList();
            }
            catch (SocketException ex)
            {
                // Only socket failures turn into null. Other exceptions still reach the caller,
                // after the semaphore has been released.
                IARLogStatic.TrackError("A discovery round failed.", ex);
                return null;
            }
            finally
            {
                _round.Release();
            }
        }
    }
}

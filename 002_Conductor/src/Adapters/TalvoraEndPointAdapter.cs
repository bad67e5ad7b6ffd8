/*
 * Fills the device dialog list from a discovery browser, keeping rows sorted by name with the
 * connected device at the top. Found events are handled on the UI thread at once, while lost
 * events are queued and drained every five seconds by a timer that also posts to the UI thread. A
 * sorted set of names mirrors the list rows, and GetIndex converts a name's sorted position into
 * its row position. Tapping a row resolves the device and raises TalvoraSelected or ResolveFailed;
 * a long press offers to send device information by email. StopDiscovery unsubscribes from the
 * browser, so the adapter receives no more events after it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Talvora.Core;
using Talvora.Core.Abstractions;
using Talvora.Core.Player;
using Talvora.Core.Setting;
using Conductor.Util;

namespace Conductor.Adapters
{
    internal class TalvoraEndPointAdapter : BrowserAdapter
    {
        protected readonly ITalvoraInfoBrowser browser;

        /// <summary>
        /// Mirrors the names shown in the list in sorted order; row positions are computed from it,
        /// so it must change together with the adapter's items.
        /// </summary>
        private readonly SortedSet<string> talvoraNames;
        // While user is interacting with ListView, talvora items won't be removed.
        // For the safe, we wait until the interaction stoped and then remove them on UI thread.
        private readonly ConcurrentQueue<string> lostTalvoras;
        /// <summary>
        /// Fires every 5000 ms on a worker thread once StartDiscovery has run, and each tick drains
        /// the lost-device queue.
        /// </summary>
        private readonly Timer timer;

        /// <summary>
        /// Set only in StartDiscovery, so before that GetIndex places rows purely by sort order.
        /// </summary>
        private string connectedTalvoraName;

        public TalvoraEndPointAdapter(Activity context) : base(context)
        {
            talvoraNames = new SortedSet<string>();
            lostTalvoras = new ConcurrentQueue<string>();

            browser = TalvoraBrowser.Current;
            browser.TalvoraFound += Browser_TalvoraFound;
            browser.TalvoraLost += Browser_TalvoraLost;

            timer = new Timer(5000);
            timer.Elapsed += Timer_Elapsed;

            // The current device is listed immediately, so it appears before discovery reports
            // anything.
            var talvora = TalvoraHelper.CurrentTalvora;
            if (talvora != null)
            {
                talvoraNames.Add(talvora.Name);
                Add(new TalvoraInfo
                {
                    Name = talvora.Name,
                    IPAddress = talvora.ConnectionInfo.IPV4Address
                });
                NotifyDataSetChanged();
            }
        }

        public event EventHandler<ITalvoraEndPoint> TalvoraSelected;
        public event EventHandler<string> ResolveFailed;

        /// <summary>
        /// e.Which is the tapped row, read as an index into the adapter's items.
        /// </summary>
        public async override void OnDialogClick(object sender, DialogClickEventArgs e)
        {
            TalvoraInfo talvora = GetItem(e.Which);
            ITalvoraEndPoint endPoint = await talvora.ResolveAsync(browser);
            if (endPoint != null)
            {
                TalvoraSelected?.Invoke(this, endPoint);
            }
            else
            {
                ResolveFailed?.Invoke(this, talvora.Name);
            }

            // No need to find Talvora any more after key component chosen.
            browser.StopDiscovery();
        }

        public override async void OnDialogLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            TalvoraInfo talvoraInfo = GetItem(e.Position);
            // Resolving starts before the dialog is shown so it can proceed while the user reads
            // it; on cancel the result is not used.
            Task<ITalvoraEndPoint> endPointTask = talvoraInfo.ResolveAsync(browser);
            var builder = DialogBuilder.Create(this.Context)
                .SetTitle(talvoraInfo.Name)
                .SetMessage(Resource.String.sendDeviceInfo);
            if (!await DialogBuilder.ShowOkayCancelDialog(builder))
            {
                return;
            }

            var endPoint = await endPointTask;
            if (endPoint == null)
            {
                ResolveFailed?.Invoke(this, talvoraInfo.Name);
                return;
            }

            // Full device information is loaded before the support email is built from it.
            var talvora = TalvoraFactory.Create(endPoint);
            await talvora.LoadInformationAsync();
            var email = await this.Context.CreateRemoteSupportEmailAsync(talvora);
            (this.Context as Activity)?.StartActivity(email);
        }

        /// <summary>
        /// The connected name is recorded here so GetIndex can pin that device to the first row
        /// while discovery runs.
        /// </summary>
        public override void StartDiscovery()
        {
            connectedTalvoraName = TalvoraHelper.CurrentTalvora?.Name;
            timer.Start();
            browser.StartDiscovery();
        }

        public override void StopDiscovery()
        {
            connectedTalvoraName = null;
            timer.Stop();
            browser.StopDiscovery();
            // After this the adapter no longer reacts to the browser, and the name set is emptied.
            browser.TalvoraFound -= Browser_TalvoraFound;
            browser.TalvoraLost -= Browser_TalvoraLost;
            talvoraNames.Clear();
        }

        private void Browser_TalvoraFound(object sender, TalvoraInfo talvora)
        {
            // Discovery events may arrive off the UI thread, so the list is changed only inside a
            // post to the main handler.
            MainActivity.MainHandler.Post(() =>
            {
                // Adding first means GetIndex already counts this name, giving the row it must
                // occupy.
                var isAlreadyAdded = !talvoraNames.Add(talvora.Name);
                var itemIndex = GetIndex(talvora.Name);
                if (isAlreadyAdded)
                {
                    TalvoraInfo talvoraItem = GetItem(itemIndex);
                    // A repeat report only fills fields that are still null and never overwrites
                    // known values.
                    talvoraItem.IPAddress ??= talvora.IPAddress;
                    talvoraItem.Model ??= talvora.Model;
                    talvoraItem.SoftwareVersion ??= talvora.SoftwareVersion;
                }
                else
                {
                    Insert(talvora, itemIndex);
                }

                NotifyDataSetChanged();
            });
        }

        /// <summary>
        /// This only queues the name, from the discovery thread; the timer removes it later on the
        /// UI thread.
        /// </summary>
        private void Browser_TalvoraLost(object sender, TalvoraInfo talvora) => lostTalvoras.Enqueue(talvora.Name);

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Timer ticks run on a worker thread, so removals are posted to the UI thread like
            // additions.
            MainActivity.MainHandler.Post(() =>
            {
                while(lostTalvoras.TryDequeue(out string talvoraName))
                {
                    // A name lost twice, or no longer listed, has nothing left to remove.
                    if (!talvoraNames.Contains(talvoraName))
                        continue;
                    // The index is taken while the name is still in the set, so it matches the
                    // row's current position.
                    var removeIndex = GetIndex(talvoraName);
                    talvoraNames.Remove(talvoraName);
                    RemoveAt(removeIndex);
                }
                NotifyDataSetChanged();
            });
        }

        private int GetIndex(string talvoraName)
        {
            // Example with names {A, B, C} and B connected: A gets 0 + 1 = 1, B gets 0, C stays at
            // 2, so the rows read B, A, C.
            int index = talvoraNames.IndexOf(talvoraName);

            // We always insert connected Talvora as first.
            if(talvoraNames.Contains(connectedTalvoraName))
            {
                int comparison = string.Compare(talvoraName, connectedTalvoraName);
                if (comparison == -1)
                {
                    index += 1;
                }
                else if (comparison == 0)
                {
                    index = 0;
                }
            }

            return index;
        }

        /// <summary>
        /// Removes by looking up the item at the row and then removing that object from the
        /// adapter.
        /// </summary>
        private void RemoveAt(int index)
        {
            TalvoraInfo talvora = GetItem(index);
            Remove(talvora);
        }
    }
}

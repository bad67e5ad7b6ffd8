/*
 * Pages through a list the player keeps, asking it for one slice at a time. The JObject handed in
 * names the list, and each request is a copy of it with the current offset added. Every answer
 * supplies the next items, the list's total and possibly a new title. Loaded items stay in memory
 * in order, guarded by a lock so that readers and page loads do not clash. A new ordering empties
 * them, so paging starts over.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Talvora.Core.Data.Services;
using Talvora.Core.Contents;

namespace Talvora.Core.Contents.Streaming
{
    internal interface IStreamingSource
    {
        bool IsFavorites { get; }
    }

    /// <summary>
    /// One of the player's streaming lists ("streaming.list" with the list's name and key), read a
    /// page at a time; the player decides the page size and gives the whole list's size. A list the
    /// player can sort (an account's favourites) has orderings; the others are in Default order.
    /// </summary>
    internal class StreamingCollection<T> : IStreamingObjectCollection<T>, IStreamingSource, ISortable where T : IStreamingServiceObject
    {
        private readonly StreamingService _service;
        private readonly JObject _list;
        private readonly List<T> _items = new List<T>();
        /// <summary>
        /// This stays -1 until the first page arrives: until then Count reports -1 and FullyLoaded
        /// is false.
        /// </summary>
        private int _total = -1;

        public StreamingCollection(StreamingService service, JObject list, string title, IReadOnlyList<Ordering> orderings = null, Ordering order = Ordering.Default)
        {
            _service = service;
            _list = list;
            Title = title;
            SupportedOrderings = orderings ?? new Ordering[0];
            CurrentOrder = order;
            // _list is the caller's JObject itself, not a copy, so the caller's object gets the
            // order key too.
            _list["order"] = order.ToString();
        }

        public IEnumerable<Ordering> SupportedOrderings { get; }
        public Ordering CurrentOrder { get; private set; }

        /// <summary>Puts the list in the new order: it is read again from its first page.</summary>
        public void OrderBy(Ordering ordering)
        {
            lock (_items)
            {
                CurrentOrder = ordering;
                _list["order"] = ordering.ToString();
                _items.Clear();
                // Resetting to -1 makes FullyLoaded false, so the next LoadNextAsync asks for
                // offset 0 in the new order.
                _total = -1;
            }
        }

        public ContentType ServiceType => _service.ServiceType;
        public string Title { get; private set; }
        public bool IsFavorites { get; private set; }
        public int Count => _total;

        public int CountForLoadedItems
        {
            get
            {
                lock (_items)
                    return _items.Count;
            }
        }

        public bool FullyLoaded => _total >= 0 && CountForLoadedItems >= _total;

        public T this[int index]
        {
            get
            {
                lock (_items)
                    return _items[index];
            }
        }

        public async Task LoadNextAsync()
        {
            if (FullyLoaded)
                return;
            // The request is a copy, so offset never stays on _list. With 50 items loaded and a
            // total of 120, this asks for offset 50.
            var request = (JObject)_list.DeepClone();
            request["offset"] = CountForLoadedItems;
            var page = await _service.RequestAsync("streaming.list", request).ConfigureAwait(false);
            // A page without a title keeps the current one, while favorites is read again from
            // every page.
            Title = (string)page["title"] ?? Title;
            IsFavorites = (bool?)page["favorites"] ?? false;
            // Each item is built by the service and cast to T, so the list must hold only that
            // kind of item.
            var items = page["items"].Select(item => (T)_service.CreateItem((JObject)item)).ToList();
            lock (_items)
            {
                _items.AddRange(items);
                // The total comes with every page, so a list that grows or shrinks on the player
                // is followed.
                _total = (int)page["total"];
            }
        }

        /// <summary>Loads every page left.</summary>
        public async Task<IStreamingObjectCollection<T>> LoadAllAsync()
        {
            while (!FullyLoaded)
                await LoadNextAsync().ConfigureAwait(false);
            return this;
        }

        public IReadOnlyList<T> GetRange(int index, int count)
        {
            lock (_items)
                return _items.GetRange(index, count);
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (_items)
                return _items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal sealed class TracksForArtist : StreamingCollection<IStreamingTrack>, ITracksForArtist
    {
        /// <summary>
        /// No title is given, so Title stays null until the first page supplies one.
        /// </summary>
        public TracksForArtist(StreamingService service, JObject list, string artistName) : base(service, list, null)
        {
            ArtistName = artistName;
        }

        public string ArtistName { get; }
    }
}

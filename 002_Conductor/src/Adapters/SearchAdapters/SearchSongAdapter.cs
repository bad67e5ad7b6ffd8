/*
 * Wraps the song list as a search section. Extra header and footer rows are counted, typed,
 * created and bound by SearchAdapterCommon, and the remaining positions fall through to
 * SongAdapter with the index GetIndex returns.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Talvora.Core;
namespace Conductor.Adapters.SearchAdapters
{
    /// <summary>
    /// Songs found in the library, as rows of the song list (ItemClick, MoreClick, CoverClick).
    /// </summary>
    class SearchSongAdapter : SongAdapter, ISearchAdapter
    {
        public SearchSongAdapter(IReadOnlyList<ISongFromDB> songs) : base(songs)
        {
        }

        public string Header { get; set; }
        public string Footer { get; set; }
        public bool HasHeader { get; set; }
        public bool HasFooter { get; set; }
        public EventHandler ShowMore { get; set; }

        /// <summary>
        /// Songs is the base adapter's list, and the helper adds any extra rows to its count.
        /// </summary>
        public override int ItemCount => SearchAdapterCommon.GetItemCount(this, Songs.Count);

        public override int GetItemViewType(int position)
        {
            // No value from GetExtraType marks an ordinary song row.
            var type = SearchAdapterCommon.GetExtraType(this, position, Songs.Count);
            return type.HasValue ? (int)type.Value : (int)SearchAdapterCommon.ItemType.Item;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return SearchAdapterCommon.CreateViewHolder(this, parent, viewType) ?? base.OnCreateViewHolder(parent, viewType);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The base gets the index from GetIndex rather than the adapter position.
            if (!SearchAdapterCommon.BindViewHolder(this, holder))
                base.OnBindViewHolder(holder, SearchAdapterCommon.GetIndex(this, position));
        }
    }
}

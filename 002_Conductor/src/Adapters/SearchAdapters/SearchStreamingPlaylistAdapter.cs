/*
 * Shows found streaming playlists as a search section. Header and footer rows are handled by
 * SearchAdapterCommon. Every other position goes to StreamingPlaylistAdapter for its view type,
 * holder and binding, using the list index from GetIndex.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Talvora.Core.Contents.Streaming;
namespace Conductor.Adapters.SearchAdapters
{
    /// <summary>
    /// Playlists a service found (ItemClick, ItemLongClick).
    /// </summary>
    class SearchStreamingPlaylistAdapter : StreamingPlaylistAdapter, ISearchAdapter
    {
        public SearchStreamingPlaylistAdapter(IReadOnlyList<IStreamingPlaylist> playlists) : base(playlists)
        {
        }

        /// <summary>
        /// Header, footer and ShowMore are plain settable properties, read through the adapter
        /// passed to the helper.
        /// </summary>
        public string Header { get; set; }
        public string Footer { get; set; }
        public bool HasHeader { get; set; }
        public bool HasFooter { get; set; }
        public EventHandler ShowMore { get; set; }

        public override int ItemCount => SearchAdapterCommon.GetItemCount(this, playlists.Count);

        public override int GetItemViewType(int position)
        {
            var type = SearchAdapterCommon.GetExtraType(this, position, playlists.Count);
            // Playlist rows keep whatever view type the base adapter gives the mapped index.
            return type.HasValue ? (int)type.Value : base.GetItemViewType(SearchAdapterCommon.GetIndex(this, position));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return SearchAdapterCommon.CreateViewHolder(this, parent, viewType) ?? base.OnCreateViewHolder(parent, viewType);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Binding falls to the base only when the helper reports it did not bind the holder.
            if (!SearchAdapterCommon.BindViewHolder(this, holder))
                base.OnBindViewHolder(holder, SearchAdapterCommon.GetIndex(this, position));
        }
    }
}

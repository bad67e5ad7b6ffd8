/*
 * Uses the streaming track list as a search section. Header and footer rows come from
 * SearchAdapterCommon, and other positions from StreamingSongAdapter with the index from GetIndex.
 * The base's tap hooks are overridden to raise this class's events instead, so the search screen
 * decides what a tap on a track does.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Talvora.Core.Contents.Streaming;

namespace Conductor.Adapters.SearchAdapters
{
    /// <summary>
    /// Tracks a service found. Unlike the streaming song list, its taps are left to the search
    /// screen: ItemClick, MoreClick and CoverClick, each with the row view as sender.
    /// </summary>
    class SearchStreamingSongAdapter : StreamingSongAdapter, ISearchAdapter
    {
        public SearchStreamingSongAdapter(IReadOnlyList<IStreamingTrack> songs, RecyclerView recyclerView, FragmentManager fragmentManager)
            : base(songs, recyclerView, fragmentManager, false)
        {
        }

        /// <summary>
        /// These events are declared here, and the base's tap handling reaches them only through
        /// the three overrides below.
        /// </summary>
        public event EventHandler ItemClick;
        public event EventHandler MoreClick;
        public event EventHandler CoverClick;

        public string Header { get; set; }
        public string Footer { get; set; }
        public bool HasHeader { get; set; }
        public bool HasFooter { get; set; }
        public EventHandler ShowMore { get; set; }

        public override int ItemCount => SearchAdapterCommon.GetItemCount(this, songs.Count);

        public override int GetItemViewType(int position)
        {
            var type = SearchAdapterCommon.GetExtraType(this, position, songs.Count);
            // The base picks the type of a track row from the list index.
            return type.HasValue ? (int)type.Value : base.GetItemViewType(SearchAdapterCommon.GetIndex(this, position));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return SearchAdapterCommon.CreateViewHolder(this, parent, viewType) ?? base.OnCreateViewHolder(parent, viewType);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (!SearchAdapterCommon.BindViewHolder(this, holder))
                base.OnBindViewHolder(holder, SearchAdapterCommon.GetIndex(this, position));
        }

        /// <summary>
        /// The tap is forwarded with the row view as sender, and with no listener nothing happens.
        /// </summary>
        protected override void OnItemClick(View itemView, EventArgs e) => ItemClick?.Invoke(itemView, e);

        protected override void OnMoreClick(View itemView, EventArgs e) => MoreClick?.Invoke(itemView, e);

        /// <summary>
        /// The cover tap is forwarded the same way, passing the row view and the original event
        /// arguments.
        /// </summary>
        protected override void OnCoverClick(View itemView, EventArgs e) => CoverClick?.Invoke(itemView, e);
    }
}

/*
 * Lets section headers and footers in a search grid span a full row. GetSpanSize reads the view
 * type the adapter reports for each position. It returns the grid's span count from AlbumUtil for
 * Header and Footer, and 1 for any other type.
 */
using Android.Content;
using AndroidX.RecyclerView.Widget;
using Conductor.Adapters.SearchAdapters;
using Conductor.UI;

namespace Conductor.Fragments.Search
{
    // Fix pour mettre les headers sur toute la longueur du gridview
    class SpanSizeLookup : GridLayoutManager.SpanSizeLookup
    {
        private readonly Context context;
        private readonly RecyclerView.Adapter adapter;

        public SpanSizeLookup(Context context, RecyclerView.Adapter adapter)
        {
            this.context = context;
            this.adapter = adapter;
        }

        public override int GetSpanSize(int position)
        {
            // Without an adapter, every item takes a single cell.
            if (adapter == null)
                return 1;
            var type = (SearchAdapterCommon.ItemType)adapter.GetItemViewType(position);
            switch (type)
            {
                case SearchAdapterCommon.ItemType.Header:
                case SearchAdapterCommon.ItemType.Footer:
                    return AlbumUtil.GetSpanCount(context);
                default:
                    return 1;
            }
        }
    }
}

using Android.Views;
using AndroidX.RecyclerView.Widget;
using Conductor.ViewHolders;

namespace Conductor.Adapters.SearchAdapters
{
    /// <summary>
    /// What the search adapters share: an optional header row above the results and an optional
    /// footer row below them, whose button asks for more (ShowMore).
    /// </summary>
    public static class SearchAdapterCommon
    {
        /// <summary>Item and Loading have the values of StreamingAdapter.ViewType.</summary>
        public enum ItemType
        {
            Item = 1,
            Loading,
            Header,
            Footer
        }

        public static int GetItemCount(ISearchAdapter adapter, int count)
        {
            return count + (adapter.HasHeader ? 1 : 0) + (adapter.HasFooter ? 1 : 0);
        }

        /// <summary>The result's index for a row (the row's position less the header's).</summary>
        public static int GetIndex(ISearchAdapter adapter, int position)
        {
            return adapter.HasHeader ? position - 1 : position;
        }

        /// <summary>Header or Footer for those rows, null for a result's row.</summary>
        public static ItemType? GetExtraType(ISearchAdapter adapter, int position, int count)
        {
            if (adapter.HasHeader && position == 0)
                return ItemType.Header;
            if (adapter.HasFooter && GetIndex(adapter, position) == count)
                return ItemType.Footer;
            return null;
        }

        /// <summary>The holder of a header or footer row; null for other view types.</summary>
        public static RecyclerView.ViewHolder CreateViewHolder(ISearchAdapter adapter, ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.From(parent.Context);
            switch ((ItemType)viewType)
            {
                case ItemType.Header:
                    return new HeaderViewHolder(inflater.Inflate(Resource.Layout.item_search_header, parent, false));
                case ItemType.Footer:
                    var footer = new FooterViewHolder(inflater.Inflate(Resource.Layout.item_footer, parent, false));
                    footer.Footer.Click += (s, e) => adapter.ShowMore?.Invoke(adapter, e);
                    return footer;
                default:
                    return null;
            }
        }

        /// <summary>Binds a header or footer row; false for a result's row.</summary>
        public static bool BindViewHolder(ISearchAdapter adapter, RecyclerView.ViewHolder holder)
        {
            if (holder is HeaderViewHolder header)
            {
                header.Header.Text = adapter.Header;
                return true;
            }
            if (holder is FooterViewHolder footer)
            {
                footer.Footer.Text = adapter.Footer;
                return true;
            }
            return false;
        }
    }
}

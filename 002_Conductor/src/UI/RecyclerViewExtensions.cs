/*
 * Extension methods that give a RecyclerView a new layout manager: either a grid whose column
 * count comes from AlbumUtil.GetSpanCount, or a plain vertical linear list.
 */
using Android.Content;
using AndroidX.RecyclerView.Widget;

namespace Conductor.UI
{
    public static class RecyclerViewExtensions
    {
        /// <summary>A grid with the album grid's column count.</summary>
        public static void SetGridLayout(this RecyclerView recyclerView, Context context)
        {
            recyclerView.SetLayoutManager(new GridLayoutManager(context, AlbumUtil.GetSpanCount(context)));
        }

        public static void SetLinearLayout(this RecyclerView recyclerView, Context context)
        {
            recyclerView.SetLayoutManager(new LinearLayoutManager(context));
        }
    }
}

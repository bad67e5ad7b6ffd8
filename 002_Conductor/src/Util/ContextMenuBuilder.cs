/*
 * Returns the sortable collection behind a browser fragment: a ViewTypeFragment's Manager, or a
 * streaming fragment's collection only when it is ISortable and not in Default order; anything
 * else gives null.
 */
using Talvora.Core.Contents;
using Conductor.Fragments.ViewTypeFragments;
using AndroidX.Fragment.App;

namespace Conductor.Util
{
    class ContextMenuBuilder
    {
        public static ISortable GetSortableCollection(Fragment fragment)
        {
            ISortable sortableCollection = null;

            if(fragment is ViewTypeFragment local)
            {
                sortableCollection = local.Manager;
            }
            else if(fragment is IStreamingFragment streaming && streaming.Collection is ISortable sortable && sortable.CurrentOrder != Ordering.Default)
            {
                sortableCollection = sortable;
            }

            return sortableCollection;
        }
    }
}

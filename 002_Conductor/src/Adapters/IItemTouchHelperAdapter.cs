/*
 * Declares callbacks an adapter receives when items move between positions or are dismissed.
 */
namespace Conductor.Adapters
{
	interface IItemTouchHelperAdapter
    {
        void OnItemMove(int fromPosition, int toPosition);

        void OnItemMoved(int fromPosition, int toPosition);

        void OnItemDismiss(int position);
    }
}

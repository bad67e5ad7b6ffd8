/*
 * Clears a stack fragment's back stack, deferring the pop until OnResume if the fragment's state
 * is already saved.
 */
using Android.OS;
using AndroidX.Fragment.App;

namespace Conductor.Fragments
{
	static class IStackFragmentUtility
	{
		const int flags = (int)Android.App.PopBackStackFlags.Inclusive;

		public static void PopBackStack(this IStackFragment fragment, FragmentManager fragmentManager)
		{
			if (fragmentManager.BackStackEntryCount == 0) return;

			if (fragment.IsStateSaved == false)
			{
				// With a null name and the inclusive flag, every back stack entry is popped.
				fragmentManager.PopBackStackImmediate(null, flags);
			}
			else
			{
				fragment.ShouldPopBackStack = true;
			}
		}

		public static void OnResume(this IStackFragment fragment, FragmentManager fragmentManager)
		{
			if (fragment.ShouldPopBackStack)
			{
				fragmentManager.PopBackStackImmediate(null, flags);
				fragment.ShouldPopBackStack = false;
			}
		}
	}
}

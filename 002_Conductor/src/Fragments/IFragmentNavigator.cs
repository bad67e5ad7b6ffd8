/*
 * Declares navigation that pushes fragments and reacts to changes in a FragmentManager's back
 * stack.
 */
namespace Conductor.Fragments
{
	using AndroidX.Fragment.App;

	public interface IFragmentNavigator
    {
        void PushFragment(Fragment fragment);

        void OnBackStackChanged(FragmentManager manager);
    }
}

/*
 * Shows the settings screen: a toolbar layout that hosts MainSettingsFragment as a child. A
 * back-stack listener on the child manager turns the action bar's up arrow on while nested
 * settings pages are stacked. When the stack empties, it turns the arrow off and restores the
 * settings title. The listener is added in OnViewCreated and removed in OnDestroyView.
 */
using Conductor.Fragments.Settings;
using Android.OS;
using Android.Views;

namespace Conductor.Fragments
{
    public class SettingsFragment : ToolBarFragment
    {
        private MainSettingsFragment fragment;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_toolbar_child, null);
        }
            
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // This fills the inherited toolbar field, so the ToolBarFragment base installs it as
            // the action bar when the fragment is shown.
            toolbar = view.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.child_fragment_toolbar);

            fragment = new MainSettingsFragment();
            // The root page is not added to the back stack, so an entry count of 0 means only the
            // root page is showing.
            this.ChildFragmentManager.BeginTransaction().Replace(Resource.Id.toolbar_child_fragment, fragment).Commit();
            ChildFragmentManager.BackStackChanged += ChildFragmentManager_BackStackChanged;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            ChildFragmentManager.BackStackChanged -= ChildFragmentManager_BackStackChanged;
        }

        private void ChildFragmentManager_BackStackChanged(object sender, System.EventArgs e)
        {
            int count = ChildFragmentManager.BackStackEntryCount;

            // Pushing one nested page gives a count of 1 and enables the up arrow. Popping back to
            // 0 disables it and resets the title.
            bool enabled = count > 0;
            var actionBar = MainActivity.Instance.SupportActionBar;
            
            actionBar.SetDisplayHomeAsUpEnabled(enabled);
            actionBar.SetHomeButtonEnabled(enabled);

            if (count == 0)
                actionBar.Title = this.GetString(Resource.String.settings);
        }

        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);

            // The hidden state is forwarded to every child fragment.
            foreach (var fragment in ChildFragmentManager.Fragments)
                fragment.OnHiddenChanged(hidden);
        }
    }
}

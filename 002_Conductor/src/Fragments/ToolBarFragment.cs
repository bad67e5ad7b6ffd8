/*
 * Base for fragments that own a toolbar. Whenever one is shown again, it re-installs that toolbar
 * as the activity's support action bar.
 */
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;

namespace Conductor.Fragments
{
    public class ToolBarFragment : Fragment
    {
        protected AndroidX.AppCompat.Widget.Toolbar toolbar;

        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);

            if (!hidden && toolbar != null)
                MainActivity.Instance.SetSupportActionBar(toolbar);
        }
    }
}

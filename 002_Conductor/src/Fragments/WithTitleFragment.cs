/*
 * Wraps a child fragment in a layout with a back button, a title and a view-type icon. Fragment
 * and Title must be set before the view is created, because OnCreateView reads Title and
 * OnViewCreated commits Fragment as the child. The icon toggles albums between the grid
 * AlbumFragment and LinearAlbumFragment, carrying the same Albums list across. Every swap goes
 * through ReplaceFragment, which stores the new child and updates the icon.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Conductor.Fragments.ViewTypeFragments;

namespace Conductor.Fragments
{
    class WithTitleFragment : Fragment
    {
        public Fragment Fragment { get; set; } = null;
        public string Title { get; set; } = null;

        private ImageView changeViewType;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_main_queue_with_title, null);

            var back = view.FindViewById<ImageView>(Resource.Id.main_queue_back);
            back.Click += (s, e) => MainActivity.Instance.OnBackPressed();

            var title = view.FindViewById<TextView>(Resource.Id.album_title);
            title.Text = Title;

            changeViewType = view.FindViewById<ImageView>(Resource.Id.viewpager_change_view_type);
            changeViewType.Click += ChangeViewType_Click;

            return view;
        }


        private void ChangeViewType_Click(object sender, System.EventArgs e)
        {
            // A grid child becomes a linear one, and a linear child becomes a grid with GridOnly
            // set. Any other child type leaves the click without effect.
            if (Fragment is AlbumFragment gridAlbumsFragment)
            {
                var fragment = new LinearAlbumFragment() { Albums = gridAlbumsFragment.Albums };
                ReplaceFragment(fragment);
                return;
            }

            if (Fragment is LinearAlbumFragment linearAlbumsFragment)
            {
                var fragment = new AlbumFragment() { GridOnly = true, Albums = linearAlbumsFragment.Albums };
                ReplaceFragment(fragment);
            }
        }


        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // With a null Fragment, nothing is committed and the icon keeps its layout state.
            ReplaceFragment(Fragment);
        }

        private void ReplaceFragment(Fragment fragment)
        {
            if (fragment == null)
                return;

            // The stored child is updated first, so later clicks and UpdateIconVisibility see the
            // new type.
            Fragment = fragment;
            this.ChildFragmentManager.BeginTransaction().Replace(Resource.Id.main_queue_with_title_fragment, fragment).Commit();

            UpdateIconVisibility();
        }

        private void UpdateIconVisibility()
        {
            // The icon shows the mode to switch to: a grid icon while linear, and a list icon
            // while grid. For other child types the icon is made Invisible, which still keeps its
            // layout space.
            bool isVisible = Fragment is AlbumFragment || Fragment is LinearAlbumFragment;
            
            this.Activity.RunOnUiThread(() => 
            {
                if (Fragment is LinearAlbumFragment)
                {
                    changeViewType.SetImageResource(Resource.Drawable.baseline_grid_on_24);
                }
                else if (Fragment is AlbumFragment)
                {
                    changeViewType.SetImageResource(Resource.Drawable.baseline_view_headline_24);
                }
                
                changeViewType.Visibility = isVisible ? ViewStates.Visible : ViewStates.Invisible;
            });
        }
    }
}

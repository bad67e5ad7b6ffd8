/*
 * Hosts a two-tab screen that swaps a queue child and a playlist child in one container, and owns
 * a static badge counter shown on the queue navigation item. OnCreateView builds the tabs, resets
 * the badge, creates both child fragments once and shows the queue. Selecting a tab replaces the
 * child, and the playlist's GoToQueueRequested event selects the queue tab, which leads back into
 * ShowQueue. The badge is reset whenever this screen is shown again or its child back stack
 * becomes empty.
 */
using System;
using Android.OS;
using Android.Views;
using Google.Android.Material.Tabs;
using AndroidX.Fragment.App;


namespace Conductor.Fragments
{
    public class QueuePlaylistFragment : Fragment
    {
        public TabLayout Tabs { get; private set; }

        private QueueFragment queueFragment;
        private PlaylistFragment playlistFragment;
        private Fragment currentFragment;

        /// <summary>
        /// Static, so the count is shared by every instance. The setter also writes to the
        /// navigation badge.
        /// </summary>
        private static int _badge;
        public static int Badge
        {
            get => _badge;
            set
            {
                _badge = value;

                // 3 shows "3", and 12 shows "9+". Only a value of exactly 0 hides the badge.
                string count = _badge < 10 ? _badge.ToString() : "9+";

                var badge = MainActivityHelper.Badges[(int)NavigationType.Queue];
                badge.Text = count;
                badge.Visibility = _badge == 0 ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_queue_playlist, null);

            InitTabs(view);

            Badge = 0;

            queueFragment = new QueueFragment();
            playlistFragment = new PlaylistFragment();
            // Selecting the queue tab raises TabSelected, which calls ShowQueue.
            playlistFragment.GoToQueueRequested += (s, e) => Tabs.GetTabAt((int)FragmentType.Queue).Select();

            ShowQueue();
            ChildFragmentManager.BackStackChanged += FragmentManager_BackStackChanged;

            return view;
        }

        private void FragmentManager_BackStackChanged(object sender, EventArgs e)
        {
            if (ChildFragmentManager.BackStackEntryCount == 0)
                Badge = 0;
        }

        private void InitTabs(View view)
        {
            Tabs = view.FindViewById<TabLayout>(Resource.Id.queue_tab);
            Tabs.AddTab(Tabs.NewTab().SetText(Resource.String.queue));
            Tabs.AddTab(Tabs.NewTab().SetText(Resource.String.playlist));
            Tabs.TabSelected += Tabs_TabSelected;
        }

        private void Tabs_TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
        {
            // The tab position is cast to FragmentType, which relies on the order of tabs added in
            // InitTabs matching the enum's numbering.
            var fragmentType = (FragmentType)e.Tab.Position;

            switch (fragmentType)
            {
                case FragmentType.Queue:
                    ShowQueue();
                    break;

                case FragmentType.Playlist:
                    ShowPlaylist();
                    break;
            }
        }

        private void ReplaceFragment(Fragment fragment)
        {
            // CommitAllowingStateLoss does not throw when the state has already been saved, but
            // the swap may then be lost on restore.
            ChildFragmentManager.BeginTransaction().Replace(Resource.Id.queue_playlist_fragment, fragment).CommitAllowingStateLoss();
        }

        private void ShowQueue()
        {
            ReplaceFragment(queueFragment);
            currentFragment = queueFragment;
        }

        private void ShowPlaylist()
        {
            ReplaceFragment(playlistFragment);
            currentFragment = playlistFragment;
        }

        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);

            // The hidden state is forwarded to every child fragment, and then to the current one
            // directly.
            foreach (var fragment in ChildFragmentManager.Fragments)
                fragment.OnHiddenChanged(hidden);

            currentFragment.OnHiddenChanged(hidden);

            // The badge is cleared whenever this screen becomes visible.
            if (!hidden)
                Badge = 0;
        }
    }
}

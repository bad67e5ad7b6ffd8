using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using Conductor.Activities;
using Conductor.Dialogs;
using Conductor.Fragments;
using Conductor.Fragments.Search;
using Google.Android.Material.BottomNavigation;
using Talvora.Core.Player;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using Fragment = AndroidX.Fragment.App.Fragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;

namespace Conductor
{
    /// <summary>
    /// The main screen: the browser, search, queue and settings tabs of the bottom navigation,
    /// each a fragment kept alive and hidden while another is shown, over the mini player. Pages
    /// pushed from a tab go on that tab's own back stack.
    /// </summary>
    [Activity(Label = "Conductor", MainLauncher = true, LaunchMode = LaunchMode.SingleTask, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity, IFragmentNavigator, ITalvoraBrowsableActivity
    {
        private readonly Fragment[] _tabs = new Fragment[4];
        private NavigationType _current = NavigationType.Browser;
        private AlertDialog _registeredDialog;
        private VolumeDialog _volumeDialog;
        private int _queueCount;

        public static MainActivity Instance { get; private set; }

        /// <summary>Posts to the UI thread.</summary>
        public static Handler MainHandler { get; } = new Handler(Looper.MainLooper);

        public BottomNavigationView BottomNavigation { get; private set; }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Instance = this;
            ActivityHelper.InitOnStartUp(this, savedInstanceState);

            SetContentView(Resource.Layout.activity_main);

            BottomNavigation = FindViewById<BottomNavigationView>(Resource.Id.bottom_navigation);
            BottomNavigation.InflateMenu(Resource.Menu.bottom_navigation);
            // The badges go in before the tabs, because the queue tab sets its badge when its view
            // is made.
            InitBadges();
            BottomNavigation.NavigationItemSelected += OnNavigationItemSelected;

            InitTabs();

            SupportFragmentManager.BeginTransaction()
                .Add(Resource.Id.mini_player_container, new MiniPlayerFragment())
                .Commit();

            TalvoraHelper.TalvoraConnected += OnTalvoraConnected;
            TalvoraHelper.PlaylistUpdated += OnPlaylistUpdated;

            this.Show32bitDeviceWarningMessage();

            await TalvoraHelper.ConnectToLastConnectedTalvoraAsync(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            TalvoraHelper.TalvoraConnected -= OnTalvoraConnected;
            TalvoraHelper.PlaylistUpdated -= OnPlaylistUpdated;

            // A dialog must not outlive the window it belongs to.
            _registeredDialog?.Dismiss();
            _volumeDialog?.Dismiss();

            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void InitBadges()
        {
            MainActivityHelper.Badges.Clear();
            foreach (NavigationType type in Enum.GetValues(typeof(NavigationType)))
            {
                var view = LayoutInflater.Inflate(Resource.Layout.layout_badge, BottomNavigation, false);
                BottomNavigation.AddView(view);
                MainActivityHelper.Badges.Add(new Badge(view));
            }
        }

        /// <summary>
        /// Every tab is added at once and all but the browser hidden, so each tab learns from
        /// OnHiddenChanged when it is shown again.
        /// </summary>
        private void InitTabs()
        {
            _tabs[(int)NavigationType.Browser] = new BrowserFragment();
            _tabs[(int)NavigationType.Search] = new SearchFragment();
            _tabs[(int)NavigationType.Queue] = new QueuePlaylistFragment();
            _tabs[(int)NavigationType.Settings] = new SettingsFragment();

            var transaction = SupportFragmentManager.BeginTransaction();
            foreach (var tab in _tabs)
            {
                transaction.Add(Resource.Id.main_container, tab);
                if (tab != _tabs[(int)NavigationType.Browser])
                {
                    transaction.Hide(tab);
                }
            }
            transaction.Commit();

            BottomNavigation.SelectedItemId = Resource.Id.ic_browser;
        }

        private void OnNavigationItemSelected(object sender, BottomNavigationView.NavigationItemSelectedEventArgs e)
        {
            ShowTab(ToNavigationType(e.Item.ItemId));
            e.Handled = true;
        }

        private static NavigationType ToNavigationType(int itemId)
        {
            if (itemId == Resource.Id.ic_search)
            {
                return NavigationType.Search;
            }
            if (itemId == Resource.Id.ic_queue)
            {
                return NavigationType.Queue;
            }
            if (itemId == Resource.Id.ic_settings)
            {
                return NavigationType.Settings;
            }
            return NavigationType.Browser;
        }

        private void ShowTab(NavigationType type)
        {
            if (type == _current)
            {
                return;
            }

            SupportFragmentManager.BeginTransaction()
                .Hide(_tabs[(int)_current])
                .Show(_tabs[(int)type])
                .Commit();
            _current = type;
        }

        /// <summary>
        /// Pages open in the search tab when it is shown, otherwise in the browser, which is shown
        /// first if another tab is.
        /// </summary>
        public void PushFragment(Fragment fragment)
        {
            if (_current != NavigationType.Search && _current != NavigationType.Browser)
            {
                BottomNavigation.SelectedItemId = Resource.Id.ic_browser;
            }

            var containerId = _current == NavigationType.Search ? Resource.Id.search_result_container : Resource.Id.browserContainer;
            var manager = _tabs[(int)_current].ChildFragmentManager;
            var hidden = manager.FindFragmentById(containerId);

            // Hiding instead of replacing keeps the page below as it was; Back pops the pushed
            // page and shows it again.
            var transaction = manager.BeginTransaction();
            transaction.SetTransition(FragmentTransaction.TransitFragmentOpen);
            if (hidden != null)
            {
                transaction.Hide(hidden);
            }
            transaction.Add(containerId, fragment);
            transaction.AddToBackStack(null);
            transaction.Commit();
        }

        /// <summary>
        /// Pushing a page collapses the browser's app bar; back at the root list it opens again.
        /// </summary>
        public void OnBackStackChanged(FragmentManager manager)
        {
            if (manager.BackStackEntryCount == 0)
            {
                BrowserFragment.Instance?.AppBar?.SetExpanded(true, true);
            }
        }

        /// <summary>
        /// Back goes first to a shown page that handles it (the folder view goes up), then pops
        /// the shown tab's own back stack, and leaves the app only from a tab's root.
        /// </summary>
        public override void OnBackPressed()
        {
            var manager = _tabs[(int)_current].ChildFragmentManager;

            var handler = manager.Fragments.OfType<IOnBackPressed>().FirstOrDefault(f => ((Fragment)f).IsVisible);
            if (handler != null && handler.OnBackPressed())
            {
                return;
            }

            if (manager.BackStackEntryCount > 0)
            {
                manager.PopBackStack();
                return;
            }

            base.OnBackPressed();
        }

        /// <summary>The up arrow of a settings page goes back.</summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// With a player connected, the volume keys open its volume dialog, which then takes the
        /// keys itself; without one they are left to the phone.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if ((keyCode == Keycode.VolumeUp || keyCode == Keycode.VolumeDown) && TalvoraHelper.CurrentTalvora != null)
            {
                _volumeDialog ??= new VolumeDialog(this);
                if (!_volumeDialog.IsShowing)
                {
                    _volumeDialog.Show();
                }
                return true;
            }
            return base.OnKeyDown(keyCode, e);
        }

        public void RegisterAlertDialog(AlertDialog alertDialog)
        {
            _registeredDialog = alertDialog;
        }

        /// <summary>
        /// The background service keeps the notification and cleans up when the app is swiped
        /// away; it stops itself when the player disconnects, so each connection starts it.
        /// </summary>
        private void OnTalvoraConnected(object sender, EventArgs e)
        {
            _queueCount = TalvoraHelper.CurrentTalvora?.Controller?.Count ?? 0;
            StartService(new Intent(this, typeof(BackgroundService)));
        }

        /// <summary>Songs added to the queue while the queue tab is not shown count on its badge.</summary>
        private void OnPlaylistUpdated(object sender, PlaylistUpdatedEventArgs e)
        {
            var count = TalvoraHelper.CurrentTalvora?.Controller?.Count ?? 0;
            var added = count - _queueCount;
            _queueCount = count;

            if (added <= 0)
            {
                return;
            }

            MainHandler.Post(() =>
            {
                if (_current != NavigationType.Queue)
                {
                    QueuePlaylistFragment.Badge += added;
                }
            });
        }
    }
}

/*
 * Runs the media browser screen: a toolbar with service, filter, layout and copy buttons, a row of
 * view-type tabs, a row of filter toggle buttons, and a container that shows one child list
 * fragment at a time. The child fragments are built once in the constructor and reused, and
 * GetViewTypeFragment picks the local or streaming one from the current service type and view
 * type. Selecting a tab stores the view type in app settings, applies the shared DataFilter on the
 * matching manager in the background, swaps the child fragment and refreshes the toolbar summary.
 * A filter button click either replaces the DataFilter with a changed clone for local content or
 * applies the button's title for streaming content. Service changes and database open or
 * disconnect events rebuild the tabs or filter buttons; their handlers are attached in
 * OnViewCreated and removed in OnDestroyView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using Talvora.Core;
using Talvora.Core.Contents;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Data.Services;
using Talvora.Core.Player;
using Talvora.Core.Setting;
using Talvora.Core.UI;
using Talvora.Core.Utility;
using Conductor.Activities;
using Conductor.Fragments.ViewTypeFragments;
using Conductor.Util;
using Google.Android.Material.AppBar;
using Google.Android.Material.Tabs;
using Plugin.CurrentActivity;
using AlbumFragment = Conductor.Fragments.ViewTypeFragments.AlbumFragment;
using ArtistFragment = Conductor.Fragments.ViewTypeFragments.ArtistFragment;
using ComposerFragment = Conductor.Fragments.ViewTypeFragments.ComposerFragment;
using ConductorFragment = Conductor.Fragments.ViewTypeFragments.ConductorFragment;
using GenreFragment = Conductor.Fragments.ViewTypeFragments.GenreFragment;
using SongFragment = Conductor.Fragments.ViewTypeFragments.SongFragment;
using Fragment = AndroidX.Fragment.App.Fragment;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Conductor.Fragments
{
    /// <summary>
    /// Each constructor call overwrites the static Instance, so Instance refers to the most
    /// recently created browser.
    /// </summary>
    internal class BrowserFragment : ToolBarFragment, IStackFragment
    {
        /// <summary>
        /// Matches the result of CustomRadioActivity in OnActivityResult; results with any other
        /// request code are ignored there.
        /// </summary>
        private const int RequestCodeForCustomRadioActivity = 1000;

        private TabLayout viewTypeTabs;
        private Fragment topFragment;

        /// <summary>
        /// Each child fragment lives as long as this browser, so switching tabs or services reuses
        /// the same instances instead of building new ones.
        /// </summary>
        private readonly SongFragment songFragment;
        private readonly ArtistFragment artistFragment;
        private readonly AlbumFragment albumFragment;
        private readonly GenreFragment genreFragment;
        private readonly ComposerFragment composerFragment;
        private readonly ConductorFragment conductorFragment;

        private readonly FolderFragment folderFragment;

        private readonly StreamingSongFragment streamingSongFragment;
        private readonly StreamingArtistFragment streamingArtistFragment;
        private readonly StreamingAlbumFragment streamingAlbumFragment;
        private readonly StreamingGenreFragment streamingGenreFragment;
        private readonly StreamingPlaylistFragment streamingPlaylistFragment;

        /// <summary>
        /// Current content service; set from ServiceManager in OnViewCreated and
        /// OnCurrentServiceChanged, and it drives IsLocal, the tab set, the child fragment choice
        /// and which menu items are visible.
        /// </summary>
        private ContentType serviceType;

        private IMenuItem changeServiceItem;
        public static BrowserFragment Instance { get; private set; }
        public AppBarLayout AppBar { get; set; }

        public IMenuItem FilterButton { get; set; }
        private HorizontalScrollView filterTabsContainer;
        private LinearLayout filterTabs;
        private TextView toolbarTitle;
        public IMenuItem CustomInternetRadioButton { get; set; }
        /// <summary>
        /// Read by ShowFragmentAsync, UpdateSummary and the filter icon logic in
        /// OnCreateOptionsMenu; UpdateFilter replaces it with a changed clone instead of editing
        /// the previous object.
        /// </summary>
        public Talvora.Core.Contents.DataFilter Filter { get; set; } = new DataFilter();

        /// <summary>
        /// Persisted in app settings with Albums as default. OnViewTypeTabSelected stores PlayLists
        /// when the Composers slot is picked on a streaming service, so on local content that
        /// stored PlayLists reads back as Composers.
        /// </summary>
        public EViewType ViewType
        {
            get
            {
                var viewType = settings.Get(FieldsForAppConfig.ViewType, EViewType.Albums);
                if (IsLocal && viewType == EViewType.PlayLists)
                    return EViewType.Composers;
                return viewType;
            }
            private set => settings.Set(FieldsForAppConfig.ViewType, value);
        }

        private ImageView folderImage;

        /// <summary>
        /// Index of the checked filter button. For local content index 0 means no folder filter,
        /// because UpdateFilter then removes the folder entry; the share argument presets it to 3.
        /// </summary>
        private int _selectedFolderIndex = 0;
        private IMenuItem toggleItemViewType;
        public static string CurrentTitle { get; set; }
        public IMenuItem CopyContentsButton { get; private set; }

        public BrowserFragment()
        {
            Instance = this;
            songFragment = new SongFragment();
            artistFragment = new ArtistFragment();
            albumFragment = new AlbumFragment();
            genreFragment = new GenreFragment();
            composerFragment = new ComposerFragment();
            conductorFragment = new ConductorFragment();

            folderFragment = new FolderFragment();

            streamingSongFragment = new StreamingSongFragment();
            streamingArtistFragment = new StreamingArtistFragment();
            streamingAlbumFragment = new StreamingAlbumFragment();
            streamingGenreFragment = new StreamingGenreFragment();
            streamingPlaylistFragment = new StreamingPlaylistFragment();
        }

        public Fragment CurrentFragment { get; set; }

        private bool IsLocal => serviceType == ContentType.Local;

        private readonly AppSettings settings = UserSetting.Setting.App;

        private MainActivity main;

        /// <summary>
        /// The setter posts to the main handler so it can be called from background continuations;
        /// the getter yields an empty string before the view exists.
        /// </summary>
        public string ToolBarTitle
        {
            get => toolbarTitle?.Text ?? string.Empty;
            set => MainActivity.MainHandler.Post(() => toolbarTitle.Text = value);
        }

        public LayoutType CurrentAlbumLayoutType { get; private set; }

        bool IStackFragment.ShouldPopBackStack { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Needed so that OnCreateOptionsMenu and OnOptionsItemSelected are called for this
            // fragment.
            HasOptionsMenu = true;
            return inflater.Inflate(Resource.Layout.fragment_browser, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // When opened with the "share" flag, switches to the internet radio service and
            // preselects the filter button at index 3 before the tabs and filters are built below.
            if (Arguments != null && Arguments.GetBoolean("share"))
            {
                ServiceManager.it.SelectService(ContentType.InternetRadio);
                _selectedFolderIndex = 3;
            }

            CurrentAlbumLayoutType = settings.Get(FieldsForAppConfig.AlbumLayoutType, LayoutType.Medium);
            AppBar = view.FindViewById<AppBarLayout>(Resource.Id.appBar);
            toolbar = view.FindViewById<Toolbar>(Resource.Id.toolbar);
            toolbarTitle = view.FindViewById<TextView>(Resource.Id.toolbarTitle);
            folderImage = view.FindViewById<ImageView>(Resource.Id.folder_image);
            viewTypeTabs = view.FindViewById<TabLayout>(Resource.Id.viewTypeTabs);
            filterTabsContainer = view.FindViewById<HorizontalScrollView>(Resource.Id.filterTabsContainer);
            filterTabs = view.FindViewById<LinearLayout>(Resource.Id.filterTabs);
            main = MainActivity.Instance;
            main.SetSupportActionBar(toolbar);
            main.SupportActionBar.SetDisplayHomeAsUpEnabled(false);
            main.SupportActionBar.SetHomeButtonEnabled(false);
            main.SupportActionBar.Title = string.Empty;

            // The touch handler opens the sort menu on each Down event; LongClickable is turned
            // off after registering so a long press does not open it a second way.
            RegisterForContextMenu(toolbar);
            toolbar.Touch += OnToolbarTouch;
            toolbar.LongClickable = false;

            // Attached before InitializeTab because selecting the initial tab there raises this
            // event, which loads the first child fragment.
            viewTypeTabs.TabSelected += OnViewTypeTabSelected;

            // With no current service the value falls back to Local, the default ContentType value.
            serviceType = ServiceManager.it.CurrentService?.ServiceType ?? ContentType.Local;
            InitializeTab(serviceType, ViewType);
            // Filter buttons are created and removed by MainActivityHelper.InitializeFilters, so
            // the click handler is attached and detached here per child instead of per button.
            filterTabs.ChildViewAdded += FilterTabs_ChildViewAdded;
            filterTabs.ChildViewRemoved += FilterTabs_ChildViewRemoved;
            UpdateFolderFilters(IsLocal);

            // These handlers reach into views, so they are removed in OnDestroyView to stop calls
            // after the view is gone.
            TalvoraHelper.TalvoraDatabaseOpened += OnTalvoraDatabaseOpened;
            TalvoraHelper.TalvoraDisconnected += OnTalvoraDisconnected;
            ServiceManager.it.CurrentServiceChanged += OnCurrentServiceChanged;
        }

        private void FilterTabs_ChildViewRemoved(object sender, ViewGroup.ChildViewRemovedEventArgs e)
        {
            if (e.Child is ToggleButton t)
                t.Click -= OnFilterTabSelected;
        }

        private void FilterTabs_ChildViewAdded(object sender, ViewGroup.ChildViewAddedEventArgs e)
        {
            if (e.Child is ToggleButton t)
                t.Click += OnFilterTabSelected;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            TalvoraHelper.TalvoraDatabaseOpened -= OnTalvoraDatabaseOpened;
            TalvoraHelper.TalvoraDisconnected -= OnTalvoraDisconnected;
            ServiceManager.it.CurrentServiceChanged -= OnCurrentServiceChanged;
        }

        /// <summary>
        /// Visibility rules: filter only for local content outside Folders, copy hidden until
        /// something else shows it, custom radio only for internet radio, and layout toggle only
        /// while the album fragment is current.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.menu_browser, menu);
            changeServiceItem = menu.FindItem(Resource.Id.service_changed_button);
            changeServiceItem.SetIcon(ResourceHelper.GetServiceIcon(serviceType));
            FilterButton = menu.FindItem(Resource.Id.ic_filter);
            FilterButton.SetVisible(serviceType == ContentType.Local && ViewType != EViewType.Folders);
            CopyContentsButton = menu.FindItem(Resource.Id.ic_copy_all_songs);
            CopyContentsButton.SetVisible(false);
            CustomInternetRadioButton = menu.FindItem(Resource.Id.add_custom_internet_radio);
            CustomInternetRadioButton.SetVisible(serviceType == ContentType.InternetRadio);
            toggleItemViewType = menu.FindItem(Resource.Id.ic_album_layout_type);
            toggleItemViewType.SetVisible(CurrentFragment is AlbumFragment);
            UpdateAlbumLayoutTypeIcon(CurrentAlbumLayoutType);

            var ratingFilter = Filter.RatingFilter;
            // A rating range other than the whole slider (1 star to not rated) counts as an active
            // filter and switches the filter icon to its enabled form.
            var isRatingFilterExist = !(ratingFilter.Item1 == RatingFilter.OneStar && ratingFilter.Item2 == RatingFilter.NotRated);
            // A positive added-date filter or a non-default audio property filter also counts as
            // active.
            var isAddedFilterExist = Filter.AddedDateFilter > 0 || Filter.AudioPropertyFilter != default;
            if (isAddedFilterExist || isRatingFilterExist)
                FilterButton.SetIcon(Resource.Drawable.filter_enabled);
            else
                FilterButton.SetIcon(Resource.Drawable.filter);
        }
        /// <summary>
        /// Reports handled only for the service and filter items; the layout, copy and radio items
        /// act but still return false.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.service_changed_button)
            {
                View anchor = Activity.FindViewById<View>(Resource.Id.service_changed_button);
                OnServiceChangedButtonTapped(anchor);
                return true;
            }
            else if (item.ItemId == Resource.Id.ic_filter)
            {
                FilterToggleButton_Click(item, EventArgs.Empty);
                return true;
            }
            else if (item.ItemId == Resource.Id.ic_album_layout_type)
            {
                View anchor = Activity.FindViewById<View>(Resource.Id.ic_album_layout_type);
                OnAlbumLayoutTypeChanged(anchor);
            }
            else if (item.ItemId == Resource.Id.ic_copy_all_songs)
            {
                OnCopyContentsButtonTapped();
            }
            else if (item.ItemId == Resource.Id.add_custom_internet_radio)
            {
                OnCustomRadioButtonTapped();
            }
            return false;
        }

        /// <summary>
        /// Records the layout as current and picks its icon; an unknown layout throws. The toggle
        /// item is null until the options menu is created, so only the icon update is skipped then.
        /// </summary>
        private void UpdateAlbumLayoutTypeIcon(LayoutType layoutType)
        {
            CurrentAlbumLayoutType = layoutType;
            int icon;
            switch (layoutType)
            {
                case LayoutType.Large:
                    icon = Resource.Drawable.large_image;
                    break;

                case LayoutType.Medium:
                    icon = Resource.Drawable.medium_image;
                    break;

                case LayoutType.List:
                    icon = Resource.Drawable.list;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(layoutType));
            }

            toggleItemViewType?.SetIcon(icon);
        }

        private void OnToolbarTouch(object sender, View.TouchEventArgs e)
        {
            if (e.Event.Action != MotionEventActions.Down)
                return;

            // The menu appears at the touch's horizontal position and halfway down the toolbar.
            var middleHeight = toolbar.Height / 2f;
            toolbar.ShowContextMenu(e.Event.RawX, middleHeight);
        }

        /// <summary>
        /// Builds the sort menu from the current child's sortable collection, adding nothing when
        /// it has none. Each item id is the Ordering value cast to int, which OnContextItemSelected
        /// casts back; the active ordering is tinted with the accent color.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            var sortable = ContextMenuBuilder.GetSortableCollection(CurrentFragment);
            if (sortable == null)
                return;
            foreach (var ordering in sortable.SupportedOrderings)
            {
                var title = new Android.Text.SpannableString(ordering.ToString(IsLocal, ViewType));
                if (ordering == sortable.CurrentOrder)
                    title.SetSpan(new Android.Text.Style.ForegroundColorSpan(Colors.AccentColor), start: 0, title.Length(), 0);
                menu.Add(groupId: 0, (int)ordering, order: 0, title);
            }
        }

        /// <summary>
        /// Returns false on every path. Picking the active ordering does nothing; otherwise the
        /// sort runs on a background task behind a dialog, then the choice is saved and the view
        /// refreshed.
        /// </summary>
        public override bool OnContextItemSelected(IMenuItem item)
        {
            var sortable = ContextMenuBuilder.GetSortableCollection(CurrentFragment);
            if (sortable == null)
                return false;
            var ordering = (Ordering)item.ItemId;
            if (sortable.CurrentOrder == ordering)
                return false;

            Activity.RunOnUiThread(async () =>
            {
                await ActivityHelper.RunOnBackgroundWithDialog(Context, Task.Run(() => sortable.OrderBy(ordering)));
                SaveOrderingOption(ordering);
                await ApplyOrdering();
            });

            return false;
        }

        /// <summary>
        /// Local lists were sorted in place, so redrawing the adapter is enough; streaming lists
        /// reload through ApplyFilter with the current title. Only streaming passes that title to
        /// the summary.
        /// </summary>
        private async Task ApplyOrdering()
        {
            if (IsLocal)
            {
                (CurrentFragment as ViewTypeFragment)?.Adapter.NotifyDataSetChanged();
            }
            else
            {
                await ((IStreamingFragment)CurrentFragment).ApplyFilter(CurrentTitle);
            }

            UpdateSummary(ViewType, IsLocal ? null : CurrentTitle);
        }

        /// <summary>
        /// Local orderings are saved in app settings under a per-view-type key; streaming ones go
        /// to the current service's own settings.
        /// </summary>
        private void SaveOrderingOption(Ordering ordering)
        {
            if (IsLocal)
                settings.Set(ViewType.ToFieldForApp(), ordering);
            else
                ServiceManager.it.CurrentService.Settings.Set(ViewType.ToFieldForService(), ordering);
        }

        /// <summary>
        /// Makes the filter buttons act like radio buttons. Tapping the checked one unchecks it, so
        /// it is rechecked and nothing else happens. Example: with buttons 0 to 3 and index 1
        /// checked, tapping 3 sets the index to 3 and unchecks 0, 1 and 2.
        /// </summary>
        private async void OnFilterTabSelected(object sender, EventArgs e)
        {
            var tabButton = (ToggleButton)sender;
            var isCurrentTabButton = filterTabs.GetChildAt(_selectedFolderIndex) == tabButton;

            if (isCurrentTabButton == true && tabButton.Checked == false)
            {
                tabButton.Checked = true;
                return;
            }

            _selectedFolderIndex = filterTabs.IndexOfChild(tabButton);

            for (int i = 0; i < filterTabs.ChildCount; i++)
            {
                if (i != _selectedFolderIndex)
                {
                    ((ToggleButton)filterTabs.GetChildAt(i)).Checked = false;
                }
            }

            if (IsLocal == true)
            {
                // The button index itself is the folder filter value; index 0 removes the folder
                // filter instead of adding one.
                await UpdateFilter(FilterTypes.Folder, _selectedFolderIndex, _selectedFolderIndex != 0);
            }
            else if (serviceType != ContentType.AppDownLoad || serviceType != ContentType.InternetRadio)
            {
                // CurrentTitle is static and is later reused by ApplyOrdering and OnActivityResult
                // to reload the same streaming list.
                CurrentTitle = tabButton.Text;

                if (CurrentFragment is IStreamingFragment streamingFragment)
                {
                    await streamingFragment.ApplyFilter(CurrentTitle);
                    UpdateSummary(ViewType, CurrentTitle);
                }
                this.PopBackStack(ChildFragmentManager);
            }

            changeServiceItem?.SetIcon(ResourceHelper.GetServiceIcon(serviceType));
        }
        /// <summary>
        /// Tab position maps to EViewType by adding 1, so position 0 gives value 1. The stored
        /// value becomes PlayLists for the streaming Composers slot, while the local viewType keeps
        /// Composers and selects the playlist fragment through GetViewTypeFragment.
        /// </summary>
        private async void OnViewTypeTabSelected(object sender, TabLayout.TabSelectedEventArgs e)
        {
            var pos = e.Tab.Position;
            var viewType = (EViewType)(pos + 1);
            if (viewType == EViewType.Composers && serviceType != ContentType.Local)
                ViewType = EViewType.PlayLists;
            else
                ViewType = viewType;

            // The folder image shows only for the local Folders view.
            if (viewType == EViewType.Folders && serviceType == ContentType.Local)
                folderImage.Visibility = ViewStates.Visible;
            else
                folderImage.Visibility = ViewStates.Gone;

            if (filterTabs != null)
            {
                // Folders hides the filter row, and the filter button appears only for local
                // content outside Folders.
                var showFilters = viewType != EViewType.Folders;
                filterTabsContainer.Visibility = showFilters ? ViewStates.Visible : ViewStates.Gone;
                FilterButton?.SetVisible(serviceType == ContentType.Local && showFilters);
            }
            CopyContentsButton?.SetVisible(false);
            if (toggleItemViewType != null)
                toggleItemViewType.SetVisible(IsLocal && viewType == EViewType.Albums);

            // Streaming filter buttons depend on the view type, so they are rebuilt after the
            // fragment is shown; local content only needs its summary refreshed.
            await ShowFragmentAsync(viewType);

            if (!IsLocal)
            {
                UpdateFolderFilters(isLocal: false);
            }

            if (IsLocal)
            {
                UpdateSummary(viewType);
            }

            changeServiceItem?.SetIcon(ResourceHelper.GetServiceIcon(serviceType));
        }

        /// <summary>
        /// Dispatches on the item's runtime type: database items open through their manager and
        /// return silently when no database is open, streaming items arrive as tasks awaited behind
        /// a progress dialog, and a string is treated as a folder path.
        /// </summary>
        public async void GoTo(object item)
        {
            var navigator = Activity as IFragmentNavigator;
            if (item is IArtistFromDB artistFromDb)
            {
                var manager = TalvoraHelper.CurrentTalvora?.ArtistManager;
                if (manager == null)
                    return;
                ArtistBaseFragment<IArtistFromDB>.ShowAlbumOfArtist(manager, artistFromDb);
            }
            else if (item is Task<IStreamingArtist> artistTask)
            {
                var artist = await ActivityHelper.RunOnBackgroundWithDialog(main, artistTask);
                StreamingArtistFragment.ShowAlbumOfArtist(artist, navigator);
            }
            else if (item is IAlbumFromDB albumDb)
            {
                AlbumFragment.ShowDetailOfAlbum(albumDb);
            }
            else if (item is Task<IStreamingAlbum> albumTask)
            {
                IStreamingAlbum album = await ActivityHelper.RunOnBackgroundWithDialog(main, albumTask);
                StreamingAlbumFragment.ShowDetailOfAlbum(album, navigator);
            }
            else if (item is IGenreFromDB genreFromDb)
            {
                var manager = TalvoraHelper.CurrentTalvora?.GenreManager;
                if (manager == null)
                    return;
                GenreFragment.ShowAlbumOfGenre(manager, genreFromDb);
            }
            else if (item is IComposerFromDB composerFromDb)
            {
                var manager = TalvoraHelper.CurrentTalvora?.ComposerManager;
                if (manager == null)
                    return;
                ArtistBaseFragment<IComposerFromDB>.ShowAlbumOfArtist(manager, composerFromDb);
            }
            else if (item is IConductorFromDB conductorFromDb)
            {
                var manager = TalvoraHelper.CurrentTalvora?.ConductorManager;
                if (manager == null)
                    return;
                ArtistBaseFragment<IConductorFromDB>.ShowAlbumOfArtist(manager, conductorFromDb);
            }
            else if (item is string path)
            {
                // Switches to local content, and when the browser is hidden, selects it in the
                // bottom navigation and polls every 500 ms on a pool thread until it becomes
                // visible.
                ChangeService(ContentType.Local);

                if (!IsVisible)
                {
                    main.BottomNavigation.SelectedItemId = Resource.Id.ic_browser;
                    await Task.Run(async () =>
                    {
                        while (!IsVisible)
                            await Task.Delay(500);
                    });
                }

                // Position 6 maps to view type value 7 in OnViewTypeTabSelected; selecting it
                // loads that fragment before the folder fragment is sent to the path.
                viewTypeTabs.GetTabAt(6).Select();
                folderFragment.GoTo(path);
            }
        }

        /// <summary>
        /// CurrentFragment is set first so handlers running during the wait see the new child. The
        /// manager filtering is skipped when no database or manager exists. The loop waits in 100
        /// ms steps until this fragment is attached, as ChildFragmentManager needs that, and the
        /// commit allows state loss so it cannot throw after state is saved.
        /// </summary>
        private async Task ShowFragmentAsync(EViewType viewType)
        {
            var selectedFragment = GetViewTypeFragment(viewType, IsLocal);
            CurrentFragment = selectedFragment;

            await ActivityHelper.RunOnBackgroundWithDialog(Context, Task.Run(() => TalvoraHelper.CurrentTalvora?.Managers?[viewType]?.FilterWith(Filter)));

            while (!IsAdded)
            {
                await Task.Delay(100);
            }
            ChildFragmentManager.BeginTransaction()
                       .Replace(Resource.Id.browserContainer, selectedFragment)
                       .CommitAllowingStateLoss();
            // The filter that follows fills the fragment's views, so they are made now.
            ChildFragmentManager.ExecutePendingTransactions();

            this.PopBackStack(ChildFragmentManager);
        }

        /// <summary>
        /// Leaves the title unchanged for Folders, when no database is open, or when no summary is
        /// produced.
        /// </summary>
        public void UpdateSummary(EViewType viewType, string title = null)
        {
            if (viewType == EViewType.Folders)
                return;

            var talvora = TalvoraHelper.CurrentTalvora;
            if (talvora == null)
                return;

            var summary = SummaryUtils.GetSummary(talvora, serviceType, viewType, Filter, title);
            if (summary == null)
                return;

            ToolBarTitle = summary;
        }

        /// <summary>
        /// May be raised off the UI thread, so work is posted to it; Activity is checked again
        /// inside because the fragment can detach before the post runs. Rebuilding the tabs selects
        /// one and reloads the child fragment, and streaming filters are then rebuilt by the tab
        /// handler.
        /// </summary>
        private void OnCurrentServiceChanged(IStreamingService service)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (Activity == null)
                    return;
                serviceType = service?.ServiceType ?? ContentType.Local;
                InitializeTab(serviceType, ViewType);
                if (IsLocal)
                    UpdateFolderFilters(isLocal: true);
                changeServiceItem?.SetIcon(ResourceHelper.GetServiceIcon(serviceType));
            });
        }

        /// <summary>
        /// The target index is computed from the stored view type before the tabs are removed. Tabs
        /// are added unselected and the internet radio service gets one extra tab. The index is
        /// clamped to the last tab: index 6 with 5 tabs selects tab 4.
        /// </summary>
        private void InitializeTab(ContentType service, EViewType viewType)
        {
            var tintList = Resources.GetColorStateList(Resource.Color.tab_indicator_color_selector, Context.Theme);
            var index = BrowserUtility.GetIndex(viewType, service);
            viewTypeTabs.RemoveAllTabs();
            var resources = BrowserUtility.GetResources(service);
            foreach (var (drawable, title) in resources)
            {
                var tab = viewTypeTabs.NewTab().SetText(title);
                viewTypeTabs.AddTab(tab, false);
            }
            if (service == ContentType.InternetRadio)
            {
                var tab = viewTypeTabs.NewTab().SetText(Conductor.Resource.String.info);
                viewTypeTabs.AddTab(tab, false);
            }
            viewTypeTabs.GetTabAt(Math.Min(index, viewTypeTabs.TabCount - 1)).Select();
        }

        /// <summary>
        /// Rebuilds the filter buttons for the current service and view type, then touches the
        /// button at the kept index, clamped to the last one, so the saved choice is applied again.
        /// Expects at least one button.
        /// </summary>
        private void UpdateFolderFilters(bool isLocal)
        {
            var list = BrowserUtility.GetFilters(isLocal, ViewType);
            MainActivityHelper.InitializeFilters(View, isLocal, list);

            var index = Math.Min(filterTabs.ChildCount - 1, _selectedFolderIndex);
            filterTabs.GetChildAt(index).TouchView();
        }

        /// <summary>
        /// Filter is pointed at the clone before it is changed, so the previous object stays as it
        /// was. Only children derived from ViewTypeFragment are refiltered; the summary is updated
        /// afterwards either way.
        /// </summary>
        public async Task UpdateFilter(FilterTypes filterType, object value, bool isAdding)
        {
            DataFilter newFilter = (DataFilter)Filter.Clone();
            Filter = newFilter;
            if (isAdding)
            {
                newFilter[filterType] = value;
            }
            else
            {
                newFilter.Remove(filterType);
            }

            if (CurrentFragment is ViewTypeFragment f)
            {
                await f.FilterWith(newFilter);
            }
            UpdateSummary(ViewType);
            this.PopBackStack(ChildFragmentManager);
        }

        /// <summary>
        /// Conductors and Folders use the same fragment on every service; the Composers slot shows
        /// playlists on streaming services. An unknown view type throws.
        /// </summary>
        private Fragment GetViewTypeFragment(EViewType viewType, bool isLocal)
        {
            switch (viewType)
            {
                case EViewType.Songs:
                    return IsLocal ? songFragment : streamingSongFragment;
                case EViewType.Artists:
                    return isLocal ? artistFragment : streamingArtistFragment;
                case EViewType.Albums:
                    return isLocal ? albumFragment : streamingAlbumFragment;
                case EViewType.Genres:
                    return isLocal ? genreFragment : streamingGenreFragment;
                case EViewType.Composers:
                    return isLocal ? composerFragment : streamingPlaylistFragment;

                case EViewType.Conductors:
                    return conductorFragment;

                case EViewType.Folders:
                    return folderFragment;

                default:
                    throw new ArgumentOutOfRangeException(nameof(viewType));
            }
        }

        /// <summary>
        /// Does nothing without an open database; the AppDownLoad choice from the popup is ignored.
        /// </summary>
        private async void OnServiceChangedButtonTapped(View anchor)
        {
            if (TalvoraHelper.CurrentTalvora == null)
                return;
            var serviceType = await MainActivityHelper.ShowServicePopup(Activity, anchor, ServiceManager.it);
            if (serviceType == ContentType.AppDownLoad)
                return;
            ChangeService(serviceType);
        }

        /// <summary>
        /// This service type opens its external app when installed, or its store page otherwise,
        /// and the current service stays unchanged.
        /// </summary>
        public void ChangeService(ContentType serviceType)
        {
            if (serviceType == ContentType.Spotify)
            {
                const string packageName = "com.spotify.music";
                if (PackageUtil.IsInstalled(Context, packageName))
                {
                    PackageUtil.OpenApp(Context, packageName);
                    return;
                }

                PackageUtil.OpenPlayStore(Context, packageName);
                return;
            }

            // Selecting only a different service avoids a redundant change event; that event
            // rebuilds the tabs through OnCurrentServiceChanged, while menu visibility is updated
            // right away below.
            if (serviceType != this.serviceType)
            {
                ServiceManager.it.SelectService(serviceType);
            }

            FilterButton?.SetVisible(serviceType == ContentType.Local);
            CustomInternetRadioButton?.SetVisible(serviceType == ContentType.InternetRadio);
        }

        /// <summary>
        /// Updates the icon, persists the choice, and applies it directly when the album fragment
        /// is current.
        /// </summary>
        private async void OnAlbumLayoutTypeChanged(View anchor)
        {
            var layoutType = await MainActivityHelper.ShowAlbumLayoutTypePopup(Activity, anchor);
            UpdateAlbumLayoutTypeIcon(layoutType);
            settings.Set(FieldsForAppConfig.AlbumLayoutType, layoutType);
            (CurrentFragment as AlbumFragment)?.ToggleItemViewType(layoutType);
        }

        private void OnCustomRadioButtonTapped()
        {
            var intent = new Android.Content.Intent(Context, typeof(CustomRadioActivity));
            this.StartActivityForResult(intent, RequestCodeForCustomRadioActivity);
        }

        /// <summary>
        /// Any result from the custom radio screen other than Canceled reloads the streaming song
        /// list with the current title.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Android.Content.Intent data)
        {
            if (requestCode != RequestCodeForCustomRadioActivity || resultCode == (int)Result.Canceled)
                return;

            streamingSongFragment.ApplyFilter(CurrentTitle);
        }

        /// <summary>
        /// Copying runs only while the copy button is visible and the folder fragment is current.
        /// </summary>
        private void OnCopyContentsButtonTapped()
        {
            if (!CopyContentsButton.IsVisible || !(CurrentFragment is FolderFragment))
                return;

            folderFragment.OnCopyContentsButtonTapped();
        }

        /// <summary>
        /// Only an opened database matters; local filter buttons are rebuilt on the UI thread
        /// because their entries come from the database.
        /// </summary>
        private void OnTalvoraDatabaseOpened(object sender, bool isOpened)
        {
            if (!isOpened)
                return;

            if (IsLocal)
            {
                Activity.RunOnUiThread(()
                => UpdateFolderFilters(isLocal: true));
            }
        }

        /// <summary>
        /// Rebuilds the local filter buttons and refreshes the summary, which leaves the title as
        /// it is when no database remains.
        /// </summary>
        private void OnTalvoraDisconnected(object sender, EventArgs e)
        {
            Activity.RunOnUiThread(() =>
            {
                UpdateFolderFilters(isLocal: true);
                UpdateSummary(ViewType);
            });
        }

        private void FilterToggleButton_Click(object sender, EventArgs e)
        {
            var intent = new Android.Content.Intent(Context, typeof(FilterActivity));
            StartActivity(intent);
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Passes the hidden state on to every child fragment so they are told too.
        /// </summary>
        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);
            foreach (var child in ChildFragmentManager.Fragments)
            {
                child.OnHiddenChanged(hidden);
            }
        }

        /// <summary>
        /// Exposes the fragment's saved-state flag through the stack interface.
        /// </summary>
        bool IStackFragment.IsStateSaved => IsStateSaved;
    }
}

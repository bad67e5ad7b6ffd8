/*
 * Runs the search screen: a text field, a service picker, six category toggle buttons and ten
 * result lists, of which at most one is visible at a time. Typing stores the text, switches
 * between the guide and result containers, and restarts a timer whose callback is SearchAsync.
 * SearchAsync queries either the local library managers or the selected streaming service, and
 * swaps fresh adapters into every list of that source. The results stay in fields that the click
 * handlers index by adapter position, to play songs, open detail pages, show bottom-sheet popups
 * or push a "show more" page. The checked toggle button and _currentService together decide which
 * list shows, what the fourth button means, and which per-view-type recent-keyword list is shown
 * from the app settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;

using Talvora.Core;
using Talvora.Core.Contents;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Data.Services;
using Talvora.Core.Player;
using Talvora.Core.Setting;

using Bumptech.Glide;

using Conductor.Adapters;
using Conductor.Adapters.SearchAdapters;
using Conductor.Fragments.Details;
using Conductor.Fragments.ViewTypeFragments;
using Conductor.UI;
using Conductor.Util;

using Timer = Conductor.UI.Timer;

namespace Conductor.Fragments.Search {
    public class SearchFragment : ToolBarFragment, IStackFragment {
        /// <summary>
        /// Number of items each result section shows. Local searches ask for one more than this, so
        /// the extra item reveals whether a "show more" footer is needed: 11 fetched gives 10 shown
        /// plus a footer, while 10 or fewer gives no footer.
        /// </summary>
        private const int VisibleCount = 10;
        /// <summary>
        /// Delay handed to the search timer in InitTimer. Text changes restart that timer rather
        /// than searching directly, so a search waits this long after the last change.
        /// </summary>
        private const long SearchDelayTimeMilliseconds = 1000;

        /// <summary>
        /// Footer labels for the result sections, loaded from resources in
        /// InitializeLocalizationStrings each time the view is created. They are static, so every
        /// instance shares whatever values were loaded last.
        /// </summary>
        private static string ShowMoreSongs;
        private static string ShowMoreArtists;
        private static string ShowMoreAlbums;
        private static string ShowMoreGenres;
        private static string ShowMoreComposers;
        private static string ShowMoreConductors;
        private static string ShowMorePlaylists;
        /// <summary>
        /// Holds the recent-keyword map under search_recentKeywords_map. AddToRecentKeywords and
        /// UpdateRecentKeywordRecyclerView read UserSetting.Setting.App into a local of the same
        /// name instead of using this field.
        /// </summary>
        private readonly AppSettings settings = UserSetting.Setting.App;

        private MainActivity main;
        /// <summary>
        /// LocalContents selects the local-library path everywhere: search, suggestions, button
        /// labels and list visibility. Any other value selects the streaming service of that type
        /// from ServiceManager.
        /// </summary>
        private ContentType _currentService;

        private AutoCompleteTextView searchView;
        private ImageView clearKeyword;
        private ProgressBar progressLoading;
        private ImageView serviceForSearching;
        private TextView removeAllKeywords;

        private View searchGuideContainer;
        private View searchResultContainer;

        /// <summary>
        /// Recent keywords kept per view type. Loaded from settings in InitKeywordContainer, and
        /// reloaded in UpdateRecentKeywordRecyclerView and UpdateVisibility. The list shown is the
        /// one for _selectedViewType.
        /// </summary>
        private Dictionary<EViewType, List<string>> _allViewTypeKeywords;
        /// <summary>
        /// Category of the checked toggle button, set through GetViewTypeFromIndex by
        /// UpdateSelectedTab and ViewType_Click. It picks the recent-keyword list and the library
        /// manager that gives suggestions.
        /// </summary>
        private EViewType _selectedViewType;

        /// <summary>
        /// Last local results, up to VisibleCount + 1 per category. The adapters show the first
        /// VisibleCount of these same lists, so an adapter position also indexes them in the click
        /// handlers. Search replaces them whole.
        /// </summary>
        private IReadOnlyList<ISongFromDB> songs;
        private IReadOnlyList<IArtistFromDB> artists;
        private IReadOnlyList<IAlbumFromDB> albums;
        private IReadOnlyList<IGenreFromDB> genres;
        private IReadOnlyList<IComposerFromDB> composers;
        private IReadOnlyList<IConductorFromDB> conductors;

        /// <summary>
        /// Last streaming results taken from IntegratedSearch. They may be null; the count code and
        /// GetElementsForShowing treat null as empty.
        /// </summary>
        private IReadOnlyList<IStreamingTrack> streamingSongs;
        private IReadOnlyList<IStreamingArtist> streamingArtists;
        private IReadOnlyList<IStreamingAlbum> streamingAlbums;
        private IReadOnlyList<IStreamingPlaylist> streamingPlaylists;

        /// <summary>
        /// The six category buttons. Their order in viewTypes is the index that
        /// GetViewTypeFromIndex, ToggleVisibilityByService and ToggleNoResultsImage map to a
        /// category: 0 songs, 1 artists, 2 albums, 3 genres or playlists, 4 composers, 5
        /// conductors.
        /// </summary>
        private ToggleButton view1;
        private ToggleButton view2;
        private ToggleButton view3;
        private ToggleButton view4;
        private ToggleButton view5;
        private ToggleButton view6;

        // view
        private List<ToggleButton> viewTypes;

        /// <summary>
        /// Shown only after a search whose checked category came back empty; see
        /// ToggleNoResultsImage.
        /// </summary>
        private ImageView noResultImage;

        private TextView noResultDescription;

        // Recyclerview
        private RecyclerView keywordRecyclerView;

        /// <summary>
        /// Six local result lists, each paired with one of the result fields above and with toggle
        /// index 0 to 5 in that order.
        /// </summary>
        private RecyclerView songRecyclerView;
        private RecyclerView artistRecyclerView;
        private RecyclerView albumRecyclerView;
        private RecyclerView genreRecyclerView;
        private RecyclerView composerRecyclerView;
        private RecyclerView conductorRecyclerView;

        /// <summary>
        /// Four streaming result lists, for toggle indexes 0 to 3. The playlist list stands at
        /// index 3, the slot genres take for local content.
        /// </summary>
        private RecyclerView streamingSongRecyclerView;
        private RecyclerView streamingArtistRecyclerView;
        private RecyclerView streamingAlbumRecyclerView;
        private RecyclerView streamingPlaylistRecyclerView;

        /// <summary>
        /// Created and started in InitTimer. SearchView_QueryTextChange restarts it on every text
        /// change.
        /// </summary>
        private Timer timer;
        private ITalvora talvora;
        private IPlayerController controller;
        /// <summary>
        /// Text last passed to UpdateVisibility. SearchAsync, ShowMore_Click and OnHiddenChanged
        /// search with this value, not with searchView.Text, so UpdateVisibility has to run before
        /// a search for the new text to be used.
        /// </summary>
        private string keyword;

        public static IStreamingArtist StreamingArtist { get; set; }
        public static IStreamingAlbum StreamingAlbum { get; set; }
        public static IStreamingPlaylist StreamingPlaylist { get; set; }
        /// <summary>
        /// Returns the stored list itself, so calling Remove on the result edits
        /// _allViewTypeKeywords directly. A type with no entry gets a new empty list that is not
        /// placed in the map, so changes made to it are not kept.
        /// </summary>
        private List<string> CurrentViewTypeKeywords {
            get {
                return _allViewTypeKeywords.TryGetValue(_selectedViewType, out var keywords) ? keywords : new List<string>();
            }
        }

        /// <summary>
        /// Forwards to the base fragment's own IsStateSaved.
        /// </summary>
        bool IStackFragment.IsStateSaved => base.IsStateSaved;
        bool IStackFragment.ShouldPopBackStack { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => inflater.Inflate(Resource.Layout.fragment_search, null);

        /// <summary>
        /// The view-type buttons are found before InitService, because UpdateViewType, reached from
        /// UpdateService, does nothing while view4 to view6 are null. The timer is created last,
        /// after every view that SearchAsync touches has been looked up.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState) {
            base.OnViewCreated(view, savedInstanceState);
            main = MainActivity.Instance;
            talvora = TalvoraHelper.CurrentTalvora;
            controller = talvora?.Controller;
            InitializeLocalizationStrings();
            InitViewTypeFilters(view);
            InitService(view);
            InitNoResultImage(view);
            InitSearchView(view);
            InitSearchContainer(view);
            InitLoadingProgress(view);
            InitRemoveAllKeywords(view);
            InitKeywordContainer(view);
            InitSongContainer(view);
            InitArtistContainer(view);
            InitAlbumContainer(view);
            InitGenreContainer(view);
            InitComposerContainer(view);
            InitConductorContainer(view);
            InitStreamingSongContainer(view);
            InitStreamingArtistContainer(view);
            InitStreamingAlbumContainer(view);
            InitStreamingPlaylistContainer(view);
            InitTimer();

            // Unsubscribed in OnDestroyView, so the handler is removed when the views it clears
            // are destroyed.
            TalvoraHelper.TalvoraDisconnected += OnTalvoraDisconnected;
        }

        public override void OnResume() {
            base.OnResume();
            this.OnResume(ChildFragmentManager);
        }

        /// <summary>
        /// Showing the fragment again brings it in line with the rest of the app: the player, the
        /// browser's category, the keywords, the service and any pushed result pages. Hiding it
        /// only hides the keyboard.
        /// </summary>
        public override async void OnHiddenChanged(bool hidden) {
            base.OnHiddenChanged(hidden);

            // Pushed result pages live in this fragment's ChildFragmentManager, so they are told
            // about the change too.
            foreach (var fragment in ChildFragmentManager.Fragments)
                fragment.OnHiddenChanged(hidden);

            if (!hidden) {
                // The player may have changed while the fragment was hidden, so the helper's
                // current instance and its controller are fetched again.
                talvora = TalvoraHelper.CurrentTalvora;
                controller = talvora?.Controller;
                UpdateSelectedTab();
                // The tab's touch above leaves the keywords as they were: they are shown for its type here.
                UpdateRecentKeywords();
                UpdateService();
                // The keyboard opens only when no result page has been pushed on top. The 500 ms
                // delayed call does nothing if the fragment has been hidden again by then.
                if (ChildFragmentManager.BackStackEntryCount < 1) {
                    searchView.PostDelayed(() => {
                        if (IsHidden)
                            return;

                        ViewUtil.ShowKeyboard(Context, searchView);
                    }, 500);
                }

                // With no searched keyword there is nothing to filter the pushed pages with.
                if (keyword == null)
                    return;

                var filter = new DataFilter {
                    { FilterTypes.QueryString, keyword }
                };


                // Pushed "show more" pages are WithTitleFragments that wrap a ViewTypeFragment.
                // Each one is filtered again with the current keyword, one after another, so its
                // list reflects the current library.
                var visibleFragments = ChildFragmentManager.Fragments
                                       .OfType<WithTitleFragment>()
                                       .Select(x => x.Fragment)
                                       .OfType<ViewTypeFragment>();

                foreach (var fragment in visibleFragments)
                    await fragment.FilterWith(filter);
            }
            else {
                // Hiding the fragment closes the keyboard that the delayed call above may have
                // opened.
                ViewUtil.HideKeyboard(Context, searchView);
            }
        }

        public override void OnDestroyView() {
            base.OnDestroyView();
            TalvoraHelper.TalvoraDisconnected -= OnTalvoraDisconnected;
        }

        /// <summary>
        /// Fills the static footer labels before any adapter reads them in Search or
        /// StreamingSearch.
        /// </summary>
        private void InitializeLocalizationStrings() {
            ShowMoreSongs = GetString(Resource.String.TV_showmoresongs);
            ShowMoreArtists = GetString(Resource.String.TV_showmoreartists);
            ShowMoreAlbums = GetString(Resource.String.TV_showmorealbums);
            ShowMoreGenres = GetString(Resource.String.TV_showmoregenres);
            ShowMoreComposers = GetString(Resource.String.TV_showmorecomposers);
            ShowMoreConductors = GetString(Resource.String.TV_showmoreconductors);
            ShowMorePlaylists = GetString(Resource.String.TV_showmoreplaylists);
        }

        private void InitLoadingProgress(View view) => progressLoading = view.FindViewById<ProgressBar>(Resource.Id.progress_loading);

        /// <summary>
        /// The icon opens the service popup, and UpdateService sets the starting service and its
        /// icon.
        /// </summary>
        private void InitService(View view) {
            serviceForSearching = view.FindViewById<ImageView>(Resource.Id.search_service);
            serviceForSearching.Click += ServiceForSearching_Click;
            UpdateService();
        }

        private void UpdateService() {
            // With no current service, the search uses local content.
            _currentService = ServiceManager.it.CurrentService?.ServiceType ?? IStreamingService.Type.LocalContents;
            // Relabels and hides the category buttons to fit the service before its icon is
            // loaded.
            UpdateViewType(_currentService);
            Glide.With(this).Load(ResourceHelper.GetServiceIcon(_currentService)).Into(serviceForSearching);
        }

        private void InitTimer() {
            // Repeat = false gives one firing per start. The timer starts at once; with keyword
            // still null, the first SearchAsync returns without doing anything.
            timer = new Timer(SearchDelayTimeMilliseconds, () => SearchAsync()) { Repeat = false };
            timer.Start();
        }

        /// <summary>
        /// Clears the keywords of every view type, not only the selected one. It then saves the
        /// empty map and redraws the list.
        /// </summary>
        private void InitRemoveAllKeywords(View view) => removeAllKeywords = view.FindViewById<TextView>(Resource.Id.remove_all_keywords).Apply(x => x.Click += (s, e) => {
            _allViewTypeKeywords.Clear();
            settings.Set(FieldsForAppConfig.search_recentKeywords_map, _allViewTypeKeywords);
            UpdateRecentKeywords();
        });

        private void InitViewTypeFilters(View view) {
            view1 = view.FindViewById<ToggleButton>(Resource.Id.view1);
            view2 = view.FindViewById<ToggleButton>(Resource.Id.view2);
            view3 = view.FindViewById<ToggleButton>(Resource.Id.view3);
            view4 = view.FindViewById<ToggleButton>(Resource.Id.view4);
            view5 = view.FindViewById<ToggleButton>(Resource.Id.view5);
            view6 = view.FindViewById<ToggleButton>(Resource.Id.view6);

            // Every button shares ViewType_Click. The click handler reads the button's position in
            // this list as its category index.
            viewTypes = new List<ToggleButton> {view1, view2, view3, view4, view5, view6};
            foreach (var button in viewTypes)
                button.Click += ViewType_Click;

            UpdateSelectedTab();
        }

        private void UpdateSelectedTab() {
            // Follows the category of the browser page. Without a BrowserFragment instance, albums
            // are selected.
            _selectedViewType = BrowserFragment.Instance?.ViewType ?? EViewType.Album;
            // All buttons are unchecked first. The index below picks the single button that gets
            // touched.
            foreach (var btn in viewTypes)
                btn.Checked = false;

            // The fourth button maps from both Genre and Playlist because its meaning depends on
            // the service; anything unmapped falls back to the album button.
            var index = _selectedViewType switch {
                EViewType.Song => 0,
                EViewType.Artist => 1,
                EViewType.Album => 2,
                EViewType.Genre => 3,
                EViewType.Playlist => 3,
                EViewType.Composer => 4,
                EViewType.Conductor => 5,
                _ => 2
            };

            // Example: Genre maps to 3. If the current service's capabilities lack HasAlbumArtist,
            // 3 becomes 2 and the album button is used instead.
            if (index == 3 && !_currentService.GetCapability().HasFlag(StreamingServiceFeatures.HasAlbumArtist))
                index = 2;

            // The button's own type, so the touch below only checks it (a browser type without a
            // button, such as folders, would otherwise switch lists before the views exist).
            _selectedViewType = GetViewTypeFromIndex(index);
            viewTypes[index].TouchView();
        }

        /// <summary>
        /// Both views are hidden by UpdateVisibility on each text change, and shown again only by
        /// ToggleNoResultsImage.
        /// </summary>
        private void InitNoResultImage(View view) {
            noResultImage = view.FindViewById<ImageView>(Resource.Id.no_result_image);
            noResultDescription = view.FindViewById<TextView>(Resource.Id.no_result_description);
        }

        /// <summary>
        /// Each Init*Container starts its result field as an empty list, so ToggleNoResultsImage
        /// and the click handlers see an empty list rather than null before the first search. Grid
        /// sections use AlbumUtil's span count; list sections use a LinearLayoutManager.
        /// </summary>
        private void InitStreamingPlaylistContainer(View view) {
            streamingPlaylists = new List<IStreamingPlaylist>();
            streamingPlaylistRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_playlist);
            // This grid manager is replaced by SetSpanForGridLayout after every streaming search.
            streamingPlaylistRecyclerView.SetLayoutManager(new GridLayoutManager(Context, AlbumUtil.GetSpanCount(Context)));
            streamingPlaylistRecyclerView.SetItemAnimator(new DefaultItemAnimator());
            streamingPlaylistRecyclerView.NestedScrollingEnabled = false;
        }
        private void InitStreamingAlbumContainer(View view) {
            streamingAlbums = new List<IStreamingAlbum>();
            streamingAlbumRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_streaming_albums);
            // Replaced by SetSpanForGridLayout after each streaming search, like the playlist
            // grid.
            streamingAlbumRecyclerView.SetLayoutManager(new GridLayoutManager(Context, AlbumUtil.GetSpanCount(Context)));
            streamingAlbumRecyclerView.SetItemAnimator(new DefaultItemAnimator());
            streamingAlbumRecyclerView.NestedScrollingEnabled = false;
        }

        private void InitStreamingArtistContainer(View view) {
            streamingArtists = new List<IStreamingArtist>();
            streamingArtistRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_streaming_artists);
            // Streaming artists are a grid, unlike the local artist list, and SetSpanForGridLayout
            // replaces this manager after each search.
            streamingArtistRecyclerView.SetLayoutManager(new GridLayoutManager(Context, AlbumUtil.GetSpanCount(Context)));
            streamingArtistRecyclerView.SetItemAnimator(new DefaultItemAnimator());
            streamingArtistRecyclerView.NestedScrollingEnabled = false;
        }

        private void InitStreamingSongContainer(View view) {
            streamingSongs = new List<IStreamingTrack>();
            streamingSongRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_streaming_songs);
            streamingSongRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            streamingSongRecyclerView.SetItemAnimator(new DefaultItemAnimator());
            streamingSongRecyclerView.NestedScrollingEnabled = false;
        }

        private void InitConductorContainer(View view) {
            conductors = new List<IConductorFromDB>();
            conductorRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.conductor_recycler_view);
            conductorRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            conductorRecyclerView.SetItemAnimator(new DefaultItemAnimator());
            conductorRecyclerView.NestedScrollingEnabled = false;
        }

        private void InitComposerContainer(View view) {
            composers = new List<IComposerFromDB>();
            composerRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.composer_recycler_view);
            composerRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            composerRecyclerView.SetItemAnimator(new DefaultItemAnimator());
            composerRecyclerView.NestedScrollingEnabled = false;
        }

        private void InitGenreContainer(View view) {
            genres = new List<IGenreFromDB>();
            genreRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.genre_recycler_view);
            // Replaced by SetSpanForGridLayout after each local search.
            genreRecyclerView.SetLayoutManager(new GridLayoutManager(Context, AlbumUtil.GetSpanCount(Context)));
            genreRecyclerView.SetItemAnimator(new DefaultItemAnimator());
            genreRecyclerView.NestedScrollingEnabled = false;
        }

        private void InitAlbumContainer(View view) {
            albums = new List<IAlbumFromDB>();
            albumRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.album_recycler_view);
            albumRecyclerView.SetItemAnimator(new DefaultItemAnimator());
            // Replaced by SetSpanForGridLayout after each local search.
            albumRecyclerView.SetLayoutManager(new GridLayoutManager(Context, AlbumUtil.GetSpanCount(Context)));
            albumRecyclerView.NestedScrollingEnabled = false;
        }

        private void InitArtistContainer(View view) {
            artists = new List<IArtistFromDB>();
            artistRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.artist_recyclr_view);
            artistRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            artistRecyclerView.SetItemAnimator(new DefaultItemAnimator());
            artistRecyclerView.NestedScrollingEnabled = false;
        }

        private void InitSongContainer(View view) {
            songs = new List<ISongFromDB>();
            songRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
            songRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            songRecyclerView.SetItemAnimator(new DefaultItemAnimator());
            songRecyclerView.NestedScrollingEnabled = false;
        }

        private void InitKeywordContainer(View view) {
            // A missing setting yields an empty map, so CurrentViewTypeKeywords gives an empty
            // list for every type.
            _allViewTypeKeywords = settings.Get(FieldsForAppConfig.search_recentKeywords_map, new Dictionary<EViewType, List<string>>());

            keywordRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.keyword_recycler_view);
            keywordRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            keywordRecyclerView.SetItemAnimator(new DefaultItemAnimator());
            keywordRecyclerView.NestedScrollingEnabled = false;
            // Needs keywordRecyclerView, so it runs only after the lookup above.
            UpdateRecentKeywords();
        }

        private void InitSearchContainer(View view) {
            searchGuideContainer = view.FindViewById<View>(Resource.Id.search_guide_container);
            searchResultContainer = view.FindViewById<View>(Resource.Id.search_result_container);
        }

        private void InitSearchView(View view) {
            searchView = view.FindViewById<AutoCompleteTextView>(Resource.Id.search_view);
            // Four handlers drive the field: text changes (suggestions plus delayed search), the
            // IME search action, losing focus (hides the keyboard) and picking a suggestion.
            searchView.TextChanged += SearchView_QueryTextChange;
            searchView.EditorAction += SearchView_EditorAction;
            searchView.FocusChange += SearchView_FocusChange;
            searchView.ItemClick += SearchView_ItemClick;

            // The clear icon empties the field. The TextChanged handler then hides the icon
            // itself.
            clearKeyword = view.FindViewById<ImageView>(Resource.Id.searchview_clearkeyword).Apply(x => x.Click += ClearKeyword_Click);
        }

        /// <summary>
        /// Switches the search source to the service picked in the popup, refits the category
        /// buttons and keywords to it, and repeats the search if text is present.
        /// </summary>
        private async void ServiceForSearching_Click(object sender, EventArgs e) {
            var serviceType = await MainActivityHelper.ShowServicePopup(Activity, serviceForSearching, ServiceManager.it, true);
            // An Unknown result changes nothing.
            if (serviceType == ContentType.Unknown)
                return;

            _currentService = serviceType;
            // Clearing focus first hides the keyboard through SearchView_FocusChange.
            CollapseSearchView();
            UpdateViewType(serviceType);
            UpdateRecentKeywords();
            serviceForSearching.SetImageResource(_currentService.GetServiceIcon());
            // The repeated search uses the keyword field set by the last UpdateVisibility, which
            // matches the field's text.
            if (string.IsNullOrEmpty(searchView.Text))
                return;

            await SearchAsync();
        }

        private void SearchView_QueryTextChange(object sender, TextChangedEventArgs e) {
            // e.Text is a character sequence; string.Concat joins its characters into the current
            // text.
            var text = string.Concat(e.Text);
            var isLocal = _currentService == ContentType.LocalContents;
            Android.Util.Log.Debug("SearchFragment", "keyword: " + text);
            // The clear icon shows only while there is text.
            clearKeyword.Visibility = string.IsNullOrEmpty(text) ? ViewStates.Gone : ViewStates.Visible;
            if (isLocal && _selectedViewType != EViewType.None) {
                // Suggestions come only from the local library manager for the selected category.
                // Streaming services get no drop-down.
                // Without a player there is no library to suggest from: the drop-down stays empty.
                var suggestions = talvora?.Managers?[_selectedViewType]?.GetSuggestion(text) ?? new List<string>();
                var arrayAdapter = new ArrayAdapter(Context, Android.Resource.Layout.SimpleListItem1, suggestions);
                searchView.Adapter = arrayAdapter;
            }
            else {
                searchView.Adapter = null;
            }

            // Stores the text as keyword and switches containers before the timer is restarted, so
            // the delayed SearchAsync reads this text.
            UpdateVisibility(text);
            timer.RestartTimer();
        }

        /// <summary>
        /// A picked suggestion is searched for and kept among the recent keywords. Attached once,
        /// in InitSearchView.
        /// </summary>
        private void SearchView_ItemClick(object sender, AdapterView.ItemClickEventArgs e) {
            if (e.View is TextView textView) {
                var clickedText = textView.Text;
                // Sets the keyword field that SearchAsync reads, so it has to come before the
                // search call.
                UpdateVisibility(clickedText);
                AddToRecentKeywords(clickedText);
                // Not awaited: the handler returns at once and the search finishes on its own.
                SearchAsync();
                CollapseSearchView();
            }
        }

        private void SearchView_EditorAction(object sender, TextView.EditorActionEventArgs e) {
            var view = (AutoCompleteTextView) sender;
            // Only the IME search action of this field starts a search. Other actions fall through
            // untouched.
            if (view.Id == Resource.Id.search_view && e.ActionId == ImeAction.Search) {
                var text = view.Text;
                UpdateVisibility(text);
                // Started without waiting. The keyword was stored by UpdateVisibility on the line
                // above.
                SearchAsync();
                view.DismissDropDown();
                // Saved to settings first. UpdateRecentKeywordRecyclerView then reloads the map
                // from settings, so the list shows the new entry.
                AddToRecentKeywords(text);
                UpdateRecentKeywordRecyclerView();

                ViewUtil.HideKeyboard(Context, view);
            }

            // Handled stays false, so the event is not consumed and the default editor-action
            // processing still runs.
            e.Handled = false;
        }

        private void SearchView_FocusChange(object sender, View.FocusChangeEventArgs e) {
            if (!e.HasFocus)
                ViewUtil.HideKeyboard(Context, (View) sender);
        }

        /// <summary>
        /// Replaces _allViewTypeKeywords with the saved map, then posts an adapter swap for the
        /// selected type to the main handler.
        /// </summary>
        private void UpdateRecentKeywordRecyclerView() {
            var settings = UserSetting.Setting.App;
            _allViewTypeKeywords = settings.Get(FieldsForAppConfig.search_recentKeywords_map, new Dictionary<EViewType, List<string>>());

            MainActivity.MainHandler.Post(() => {
                var keywordAdapter = new KeywordAdapter(CurrentViewTypeKeywords);
                keywordAdapter.ItemClick += KeywordItem_Click;
                keywordAdapter.CloseClick += KeywordClose_Click;
                keywordRecyclerView.SwapAdapter(keywordAdapter, false);
            });
        }

        private void ClearKeyword_Click(object sender, EventArgs e) {
            // Setting empty text raises TextChanged. SearchView_QueryTextChange then hides the
            // clear icon and, through UpdateVisibility, shows the guide container.
            searchView.Text = string.Empty;
        }

        private void CollapseSearchView() => searchView.ClearFocus();

        /// <summary>
        /// Changes the category shown. No new search runs, because the last search already filled
        /// every category of its source.
        /// </summary>
        private void ViewType_Click(object sender, EventArgs e) {
            var clickedButton = (ToggleButton) sender;
            var index = viewTypes.IndexOf(clickedButton);
            var nextViewType = GetViewTypeFromIndex(index);
            // Clicking the already selected category re-checks it, since a toggle button unchecks
            // itself on a click, and skips the refresh.
            if (nextViewType == _selectedViewType) {
                clickedButton.Checked = true;
                return;
            }

            _selectedViewType = nextViewType;
            foreach (var button in viewTypes) {
                if (clickedButton != button)
                    button.Checked = false;
            }
            // The keyword list changes with the category, because keywords are stored per view
            // type.
            UpdateRecentKeywords();

            var isLocal = _currentService == ContentType.LocalContents;
            // Only list visibility and the no-result views change; the lists themselves already
            // hold the last results.
            ToggleVisibilityByService(isLocal);
            ToggleNoResultsImage(isLocal);
        }

        /// <summary>
        /// Builds the keyword list from the in-memory map. UpdateRecentKeywordRecyclerView does the
        /// same from a fresh settings read.
        /// </summary>
        private void UpdateRecentKeywords() {
            var keywordAdapter = new KeywordAdapter(CurrentViewTypeKeywords);
            keywordAdapter.ItemClick += KeywordItem_Click;
            keywordAdapter.CloseClick += KeywordClose_Click;
            keywordRecyclerView.SetAdapter(keywordAdapter);
        }

        private void KeywordItem_Click(object sender, EventArgs e) {
            // The row view is the sender, so its adapter position indexes the selected type's
            // keyword list.
            var index = keywordRecyclerView.GetChildAdapterPosition((View) sender);
            var keyword = CurrentViewTypeKeywords.ElementAtOrDefault(index);
            // Setting the text raises TextChanged, which stores the keyword through
            // UpdateVisibility before SearchAsync below reads it. If there is no keyword at that
            // position, the text is set to null.
            searchView.Text = keyword;
            SearchAsync();
        }

        private void KeywordClose_Click(object sender, EventArgs e) {
            // The close icon sits inside the row, so its parent is the row view whose adapter
            // position is needed.
            var parent = (View) ((View) sender).Parent;
            var index = keywordRecyclerView.GetChildAdapterPosition(parent);
            var deletedKeyword = CurrentViewTypeKeywords.ElementAtOrDefault(index);
            // Removes the keyword from the stored list in place, then saves the whole map. With no
            // row at that position, ElementAtOrDefault gives null and Remove finds nothing unless
            // a null is stored.
            CurrentViewTypeKeywords.Remove(deletedKeyword);
            settings.Set(FieldsForAppConfig.search_recentKeywords_map, _allViewTypeKeywords);
            UpdateRecentKeywords();
        }

        /// <summary>
        /// Opens a full-list page for one category, searched with the current keyword. It pushes
        /// nothing when no fragment fits the category or the result.
        /// </summary>
        private async void ShowMore_Click(EViewType viewType, bool isLocal) {
            var filter = new DataFilter {
                { FilterTypes.QueryString, keyword }
            };
            Fragment fragment = null;
            if (isLocal) {
                // Local: the manager of this category is filtered by the keyword, then a new list
                // fragment is made for that category. Playlist and other types get none.
                talvora.Managers.FilterWith(filter, viewType);
                fragment = viewType switch {
                    EViewType.Song => new SongFragment(),
                    EViewType.Artist => new ArtistFragment(),
                    EViewType.Album => new AlbumFragment(),
                    EViewType.Genre => new GenreFragment(),
                    EViewType.Composer => new ComposerFragment(),
                    EViewType.Conductor => new ConductorFragment(),
                    _ => null
                };
            }
            else {
                var service = ServiceManager.it[_currentService];
                // Streaming: the full result for the category is fetched while a dialog shows. The
                // fragment is picked by the runtime type of the collection; a null service, a null
                // result or another collection type leaves fragment null.
                var result = service != null
                    ? await Context.RunOnBackgroundWithDialog(service.SearchForAsync<IStreamingServiceObject>(viewType, keyword))
                    : null;
                switch (result) {
                    case IStreamingObjectCollection<IStreamingTrack> tracks:
                        fragment = new StreamingSongFragment { SongsTask = Task.FromResult(tracks) };
                        break;
                    case IStreamingObjectCollection<IStreamingArtist> artists:
                        fragment = new StreamingArtistFragment { ArtistsTask = Task.FromResult(artists) };
                        break;
                    case IStreamingObjectCollection<IStreamingAlbum> albums:
                        fragment = new StreamingAlbumFragment { AlbumsTask = Task.FromResult(albums) };
                        break;
                    case IStreamingObjectCollection<IStreamingPlaylist> playlists:
                        fragment = new StreamingPlaylistFragment { PlaylistsTask = Task.FromResult(playlists) };
                        break;
                }
            }

            if (fragment != null) {
                // Titled with the keyword. OnHiddenChanged later finds these wrappers to filter
                // them again.
                var withTitleFragment = new WithTitleFragment {
                    Title = GetString(Resource.String.header_searchingresultfor, keyword),
                    Fragment = fragment
                };
                main.PushFragment(withTitleFragment);
            }
        }

        /// <summary>
        /// Acts on a tapped result. Local songs are queued, streaming artists, albums and playlists
        /// open their detail pages, and the other local categories open their albums.
        /// </summary>
        private void SearchingResultItem_Click(object sender, EViewType viewType, bool isLocal) {

            var itemView = (View) sender;
            CollapseSearchView();

            if (isLocal) {
                // For a Song, GetItemId returns 0 and the song is taken by position below instead.
                var id = GetItemId(itemView, viewType);
                switch (viewType) {
                    case EViewType.Song:
                        var position = songRecyclerView.GetChildAdapterPosition(itemView);
                        // A position outside the list, such as RecyclerView's NO_POSITION (-1), is
                        // ignored.
                        if (!ListUtil.InBounds(songs, position))
                            return;

                        var item = songs[position];
                        // Not awaited; with no controller, nothing is added.
                        controller?.AddAsync(item);
                        break;
                    case EViewType.Artist:
                        var artist = talvora.ArtistManager.GetArtistByID(id);
                        // Opens the albums of the tapped artist, titled with the artist. Genre,
                        // composer and conductor follow the same pattern with their own managers.
                        var albumsForArtist = talvora.ArtistManager.GetSubManagerOf(artist).GetAlbums();
                        ViewTypeFragment.ShowAlbums(artist.GetTitle(), albumsForArtist);
                        break;
                    case EViewType.Album:
                        var album = talvora.AlbumManager.GetAlbumByID(id);
                        main.PushFragment(new AlbumDetailsFragment { Album = album });
                        break;
                    case EViewType.Genre:
                        var genre = talvora.GenreManager.GetGenreByID(id);
                        var albumsForGenre = talvora.GenreManager.GetSubManagerOf(genre).GetAlbums();
                        ViewTypeFragment.ShowAlbums(genre.GetTitle(), albumsForGenre);
                        break;
                    case EViewType.Composer:
                        var composer = talvora.ComposerManager.GetComposerByID(id);
                        var albumsForComposer = talvora.ComposerManager.GetSubManagerOf(composer).GetAlbums();
                        ViewTypeFragment.ShowAlbums(composer.GetTitle(), albumsForComposer);
                        break;
                    case EViewType.Conductor:
                        var conductor = talvora.ConductorManager.GetConductorByID(id);
                        var albumsForConductor = talvora.ConductorManager.GetSubManagerOf(conductor).GetAlbums();
                        ViewTypeFragment.ShowAlbums(conductor.GetTitle(), albumsForConductor);
                        break;
                }
            }
            else {
                // Streaming songs use the adapter's own handlers in StreamingSearch, so only
                // artists, albums and playlists arrive here.
                switch (viewType) {
                    case EViewType.Artist:
                        var artistPosition = streamingArtistRecyclerView.GetChildAdapterPosition((View) sender);
                        var streamingArtist = streamingArtists[artistPosition];
                        main.PushFragment(new StreamingArtistDetailFragment { Artist = streamingArtist });
                        break;
                    case EViewType.Album:
                        var albumPosition = streamingAlbumRecyclerView.GetChildAdapterPosition((View) sender);
                        var streamingAlbum = streamingAlbums[albumPosition];
                        main.PushFragment(new StreamingAlbumDetailFragment { Album = streamingAlbum });
                        break;
                    case EViewType.Playlist:
                        var playlistPosition = streamingPlaylistRecyclerView.GetChildAdapterPosition((View) sender);
                        var streamingPlaylist = streamingPlaylists[playlistPosition];
                        main.PushFragment(new StreamingPlaylistDetailFragment { Playlist = streamingPlaylist });
                        break;
                }
            }
        }

        /// <summary>
        /// Queues the tapped song to play next. A streaming song that CanBePlayed rejects is
        /// skipped, and with no controller nothing happens.
        /// </summary>
        private void CoverClick(object sender, bool isLocal) {
            var childItemPosition = (isLocal ? songRecyclerView : streamingSongRecyclerView).GetChildAdapterPosition((View) sender);
            IPlayableItem playable;
            if (isLocal) {
                playable = songs[childItemPosition];
            }
            else {
                var song = streamingSongs[childItemPosition];
                if (!song.CanBePlayed(Context))
                    return;

                playable = song;
            }
            controller?.AddAsync(playable, OptionForAddPosition.Next);
        }

        /// <summary>
        /// Shows the content popup for a local result. The tag names the popup in
        /// ChildFragmentManager and differs per category; a type outside the six leaves item null
        /// and shows nothing.
        /// </summary>
        private void LocalMoreClick(object sender, EViewType viewType) {
            var childItemPosition = 0;
            object item = null;
            var popupTag = string.Empty;
            switch (viewType) {
                case EViewType.Song:
                    childItemPosition = songRecyclerView.GetChildAdapterPosition((View) sender);
                    item = songs[childItemPosition];
                    popupTag = "SongFragmentBottomSheet";
                    break;
                case EViewType.Artist:
                    childItemPosition = artistRecyclerView.GetChildAdapterPosition((View) sender);
                    item = artists[childItemPosition];
                    popupTag = "ArtistFragmentBottomSheet";
                    break;
                case EViewType.Album:
                    childItemPosition = albumRecyclerView.GetChildAdapterPosition((View) sender);
                    item = albums[childItemPosition];
                    popupTag = "AlbumFragmentBottomSheet";
                    break;
                case EViewType.Genre:
                    childItemPosition = genreRecyclerView.GetChildAdapterPosition((View) sender);
                    item = genres[childItemPosition];
                    popupTag = "GenreFragmentBottomSheet";
                    break;
                case EViewType.Composer:
                    childItemPosition = composerRecyclerView.GetChildAdapterPosition((View) sender);
                    item = composers[childItemPosition];
                    popupTag = "ComposerFragmentBottomSheet";
                    break;
                case EViewType.Conductor:
                    childItemPosition = conductorRecyclerView.GetChildAdapterPosition((View) sender);
                    item = conductors[childItemPosition];
                    popupTag = "ConductorFragmentBottomSheet";
                    break;
            }

            if (item == null || string.IsNullOrEmpty(popupTag))
                return;

            // The popup is shown in this fragment's ChildFragmentManager under the category's tag.
            ContentPopupFragment.NewInstance.Apply(x => {
                x.Item = item;
                x.Show(ChildFragmentManager.BeginTransaction(), popupTag);
            });
        }

        /// <summary>
        /// Streaming counterpart of LocalMoreClick, covering songs, artists, albums and playlists,
        /// with its own tags.
        /// </summary>
        private void StreamingMore_Click(object sender, EViewType viewType) {
            var position = 0;
            object item = null;
            string popupTag = string.Empty;
            switch (viewType) {
                case EViewType.Song:
                    position = streamingSongRecyclerView.GetChildAdapterPosition((View) sender);
                    item = streamingSongs[position];
                    popupTag = "StreamingSongFragmentBottomSheet";
                    break;
                case EViewType.Artist:
                    position = streamingArtistRecyclerView.GetChildAdapterPosition((View) sender);
                    item = streamingArtists[position];
                    popupTag = "StreamingArtistFragmentBottomSheet";
                    break;
                case EViewType.Album:
                    position = streamingAlbumRecyclerView.GetChildAdapterPosition((View) sender);
                    item = streamingAlbums[position];
                    popupTag = "StreamingAlbumFragmentBottomSheet";
                    break;
                case EViewType.Playlist:
                    position = streamingPlaylistRecyclerView.GetChildAdapterPosition((View) sender);
                    item = streamingPlaylists[position];
                    popupTag = "StreamingPlaylistFragmentBottomSheet";
                    break;
            }

            if (item == null || string.IsNullOrEmpty(popupTag))
                return;

            ContentPopupFragment.NewInstance.Apply(x => {
                x.Item = item;
                x.Show(ChildFragmentManager.BeginTransaction(), popupTag);
            });
        }

        /// <summary>
        /// Maps an item view back to its database id through its adapter position in the matching
        /// list. Songs and any other type return 0.
        /// </summary>
        private int GetItemId(View view, EViewType viewType) {

            int ret = 0;
            switch (viewType) {
                case EViewType.Artist:
                    var artistPosition = artistRecyclerView.GetChildAdapterPosition(view);
                    ret = artists[artistPosition].dbID;
                    break;
                case EViewType.Album:
                    var albumPosition = albumRecyclerView.GetChildAdapterPosition(view);
                    ret = albums[albumPosition].dbID;
                    break;
                case EViewType.Genre:
                    var genrePosition = genreRecyclerView.GetChildAdapterPosition(view);
                    ret = genres[genrePosition].dbID;
                    break;
                case EViewType.Composer:
                    var composerPosition = composerRecyclerView.GetChildAdapterPosition(view);
                    ret = composers[composerPosition].dbID;
                    break;
                case EViewType.Conductor:
                    var conductorPosition = conductorRecyclerView.GetChildAdapterPosition(view);
                    ret = conductors[conductorPosition].dbID;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Stores the text as the keyword to search and switches between the guide container (empty
        /// text) and the result container (any text).
        /// </summary>
        private void UpdateVisibility(string keyword) {
            this.keyword = keyword;
            // The no-result views are hidden on every change. ToggleNoResultsImage shows them
            // again after a search if the checked category is empty.
            noResultImage.Visibility = ViewStates.Gone;
            noResultDescription.Visibility = ViewStates.Gone;
            if (string.IsNullOrEmpty(this.keyword)) {
                // An emptied field reloads the saved keywords, so the guide shows current entries.
                _allViewTypeKeywords = settings.Get(FieldsForAppConfig.search_recentKeywords_map, new Dictionary<EViewType, List<string>>());
                keywordRecyclerView.GetAdapter()?.NotifyDataSetChanged();
                searchGuideContainer.Visibility = ViewStates.Visible;
                searchResultContainer.Visibility = ViewStates.Gone;
            }
            else {
                searchGuideContainer.Visibility = ViewStates.Gone;
                searchResultContainer.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Runs one search for the stored keyword against the current source. An empty or null
        /// keyword does nothing, not even show the spinner.
        /// </summary>
        private async Task SearchAsync() {
            if (string.IsNullOrEmpty(keyword))
                return;

            progressLoading.Visibility = ViewStates.Visible;

            // The progress bar goes away when a search throws too.
            try {
                if (_currentService == ContentType.LocalContents)
                    await Search(keyword);
                else
                    await StreamingSearch(keyword);
            }
            finally {
                progressLoading.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Searches all six local categories at once and rebuilds their adapters. If any manager is
        /// missing, it returns and the previous results stay.
        /// </summary>
        private async Task Search(string keyword) {
            if (talvora == null || talvora.SongManager == null || talvora.ArtistManager == null ||
                talvora.AlbumManager == null || talvora.GenreManager == null ||
                talvora.ComposerManager == null || talvora.ConductorManager == null) {
                return;
            }

            // Database queries run off the UI thread. The result fields are replaced whole, back on
            // it, just before the adapters below: the click handlers index into these same fields.
            (songs, artists, albums, genres, composers, conductors) = await Task.Run(() => {
                var filter = new DataFilter {
                    { FilterTypes.QueryString, keyword }
                };
                // Each category asks for VisibleCount + 1 items. With 10 visible, 11 are
                // requested: getting 11 sets HasFooter, getting 10 or fewer does not.
                return (talvora.SongManager.SearchFromTop(filter, VisibleCount + 1),
                        talvora.ArtistManager.SearchFromTop(filter, VisibleCount + 1),
                        talvora.AlbumManager.SearchFromTop(filter, VisibleCount + 1),
                        talvora.GenreManager.SearchFromTop(filter, VisibleCount + 1),
                        talvora.ComposerManager.SearchFromTop(filter, VisibleCount + 1),
                        talvora.ConductorManager.SearchFromTop(filter, VisibleCount + 1));
            });

            // Counts are read from the full results, which may be one larger than the part shown,
            // to decide the footers.
            var songCount = songs.Count;
            var artistCount = artists.Count;
            var albumCount = albums.Count;
            var genreCount = genres.Count;
            var composerCount = composers.Count;
            var conductorCount = conductors.Count;
            // Each section gets a new adapter holding at most VisibleCount items, with a "show
            // more" footer only when more were found. SwapAdapter replaces the previous adapter.
            var songAdapter = new SearchSongAdapter(GetElementsForShowing(songs))
            {
                Footer = ShowMoreSongs,
                HasHeader = false,
                HasFooter = songCount > VisibleCount,
                ShowMore = (s, e) => ShowMore_Click(EViewType.Song, true)
            };
            songAdapter.ItemClick += (s, e) => SearchingResultItem_Click(s, EViewType.Song, true);
            songAdapter.MoreClick += (s, e) => LocalMoreClick(s, EViewType.Song);
            // Tapping the cover queues the song next, while tapping the row adds it through
            // SearchingResultItem_Click.
            songAdapter.CoverClick += (s, e) => CoverClick(s, true);
            songRecyclerView.SwapAdapter(songAdapter, false);

            var artistAdapter = new SearchArtistAdapter(GetElementsForShowing(artists))
            {
                Footer = ShowMoreArtists,
                HasHeader = false,
                HasFooter = artistCount > VisibleCount,
                ShowMore = (s, e) => ShowMore_Click(EViewType.Artist, true)
            };
            artistAdapter.ItemClick += (s, e) => SearchingResultItem_Click(s, EViewType.Artist, true);
            artistAdapter.MoreClick += (s, e) => LocalMoreClick(s, EViewType.Artist);
            artistRecyclerView.SwapAdapter(artistAdapter, false);

            var albumAdapter = new SearchAlbumAdapter(GetElementsForShowing(albums, true))
            {
                Footer = ShowMoreAlbums,
                HasHeader = false,
                HasFooter = albumCount > VisibleCount,
                ShowMore = (s, e) => ShowMore_Click(EViewType.Album, true)
            };
            albumAdapter.ItemClick += (s, e) => SearchingResultItem_Click(s, EViewType.Album, true);
            // In the album grid, a long press opens the popup; grid items have no more button.
            albumAdapter.ItemLongClick += (s, e) => LocalMoreClick(s, EViewType.Album);
            albumRecyclerView.SwapAdapter(albumAdapter, false);
            // Done after the swap, so the span lookup is built around the adapter now in place.
            SetSpanForGridLayout(albumRecyclerView, albumAdapter);

            var genreAdapter = new SearchGenreAdapter(GetElementsForShowing(genres, true))
            {
                Footer = ShowMoreGenres,
                HasHeader = false,
                HasFooter = genreCount > VisibleCount,
                ShowMore = (s, e) => ShowMore_Click(EViewType.Genre, true)
            };
            genreAdapter.ItemClick += (s, e) => SearchingResultItem_Click(s, EViewType.Genre, true);
            genreAdapter.ItemLongClick += (s, e) => LocalMoreClick(s, EViewType.Genre);
            genreRecyclerView.SwapAdapter(genreAdapter, false);
            SetSpanForGridLayout(genreRecyclerView, genreAdapter);

            // Composers and conductors reuse the artist adapter and the artist-style row.
            var composerAdapter = new SearchArtistAdapter(GetElementsForShowing(composers))
            {
                Footer = ShowMoreComposers,
                HasHeader = false,
                HasFooter = composerCount > VisibleCount,
                ShowMore = (s, e) => ShowMore_Click(EViewType.Composer, true)
            };
            composerAdapter.ItemClick += (s, e) => SearchingResultItem_Click(s, EViewType.Composer, true);
            composerAdapter.MoreClick += (s, e) => LocalMoreClick(s, EViewType.Composer);
            composerRecyclerView.SwapAdapter(composerAdapter, false);

            var conductorAdapter = new SearchArtistAdapter(GetElementsForShowing(conductors))
            {
                Footer = ShowMoreConductors,
                HasHeader = false,
                HasFooter = conductorCount > VisibleCount,
                ShowMore = (s, e) => ShowMore_Click(EViewType.Conductor, true)
            };
            conductorAdapter.ItemClick += (s, e) => SearchingResultItem_Click(s, EViewType.Conductor, true);
            conductorAdapter.MoreClick += (s, e) => LocalMoreClick(s, EViewType.Conductor);
            conductorRecyclerView.SwapAdapter(conductorAdapter, false);

            // Shows only the list for the checked button, then shows the no-result view if that
            // category came back empty.
            ToggleVisibilityByService(true);
            ToggleNoResultsImage(true);
        }

        /// <summary>
        /// Searches the current streaming service once and rebuilds the four streaming adapters.
        /// </summary>
        private async Task StreamingSearch(string keyword) {
            var service = ServiceManager.it[_currentService];
            // If no service is registered for the current type, nothing is searched and the old
            // results stay.
            if (service == null)
                return;

            serviceForSearching.SetImageResource(_currentService.GetServiceIcon());
            // One call returns tracks, artists, albums and playlists together.
            var searchedCollections = await service.IntegratedSearch(keyword);
            streamingSongs = searchedCollections.Tracks;
            streamingArtists = searchedCollections.Artists;
            streamingAlbums = searchedCollections.Albums;
            streamingPlaylists = searchedCollections.Playlists;
            // Null collections count as 0, so their sections get no footer.
            var songCount = streamingSongs?.Count() ?? 0;
            var artistCount = streamingArtists?.Count() ?? 0;
            var albumCount = streamingAlbums?.Count() ?? 0;
            var playlistCount = streamingPlaylists?.Count() ?? 0;
            var songAdapter = new SearchStreamingSongAdapter(GetElementsForShowing(streamingSongs), streamingSongRecyclerView, ParentFragmentManager)
            {
                Footer = ShowMoreSongs,
                HasHeader = false,
                HasFooter = songCount > VisibleCount,
                ShowMore = (s, e) => ShowMore_Click(EViewType.Song, false)
            };
            // A tap plays the song only when there is a controller and CanBePlayed allows it;
            // otherwise nothing happens.
            songAdapter.ItemClick += async (s, e) => {
                var itemView = (View) s;
                var position = streamingSongRecyclerView.GetChildAdapterPosition(itemView);
                var song = streamingSongs[position];
                if (controller == null || !song.CanBePlayed(itemView.Context))
                    return;

                await controller.AddAsync(song);
            };
            songAdapter.MoreClick += (s, e) => StreamingMore_Click(s, EViewType.Song);
            // Cover tap: queue next, with the same playability check but no controller check
            // before the null-conditional call.
            songAdapter.CoverClick += (s, e) => {
                var itemView = (View) s;
                var position = streamingSongRecyclerView.GetChildAdapterPosition(itemView);
                var song = streamingSongs[position];
                if (!song.CanBePlayed(itemView.Context))
                    return;

                controller?.AddAsync(song, OptionForAddPosition.Next);
            };
            streamingSongRecyclerView.SwapAdapter(songAdapter, false);

            // Artists use a grid here, so their span lookup is rebuilt after the swap below.
            var artistAdapter = new SearchStreamingArtistAdapter(GetElementsForShowing(streamingArtists, true))
            {
                Footer = ShowMoreArtists,
                HasHeader = false,
                HasFooter = artistCount > VisibleCount,
                ShowMore = (s, e) => ShowMore_Click(EViewType.Artist, false)
            };
            artistAdapter.ItemClick += (s, e) => SearchingResultItem_Click(s, EViewType.Artist, false);
            streamingArtistRecyclerView.SwapAdapter(artistAdapter, false);
            SetSpanForGridLayout(streamingArtistRecyclerView, artistAdapter);

            var albumAdapter = new SearchStreamingAlbumAdapter(GetElementsForShowing(streamingAlbums, true))
            {
                Footer = ShowMoreAlbums,
                HasHeader = false,
                HasFooter = albumCount > VisibleCount,
                ShowMore = (s, e) => ShowMore_Click(EViewType.Album, false)
            };
            albumAdapter.ItemClick += (s, e) => SearchingResultItem_Click(s, EViewType.Album, false);
            albumAdapter.ItemLongClick += (s, e) => StreamingMore_Click(s, EViewType.Album);
            streamingAlbumRecyclerView.SwapAdapter(albumAdapter, false);
            SetSpanForGridLayout(streamingAlbumRecyclerView, albumAdapter);

            var playlistAdapter = new SearchStreamingPlaylistAdapter(GetElementsForShowing(streamingPlaylists, true))
            {
                Footer = ShowMorePlaylists,
                HasHeader = false,
                HasFooter = playlistCount > VisibleCount,
                ShowMore = (s, e) => ShowMore_Click(EViewType.Playlist, false)
            };
            playlistAdapter.ItemClick += (s, e) => SearchingResultItem_Click(s, EViewType.Playlist, false);
            playlistAdapter.ItemLongClick += (s, e) => StreamingMore_Click(s, EViewType.Playlist);
            streamingPlaylistRecyclerView.SwapAdapter(playlistAdapter, false);
            SetSpanForGridLayout(streamingPlaylistRecyclerView, playlistAdapter);

            // Shows the streaming list for the checked button, then the no-result view if it is
            // empty.
            ToggleVisibilityByService(false);
            ToggleNoResultsImage(false);
        }

        /// <summary>
        /// Gives the list a new grid manager whose span lookup is tied to this adapter. It is
        /// called after each swap, so the lookup always matches the adapter in place.
        /// </summary>
        private void SetSpanForGridLayout(RecyclerView recyclerView, RecyclerView.Adapter adapter) {
            var layoutManager = new GridLayoutManager(Context, AlbumUtil.GetSpanCount(Context));
            layoutManager.SetSpanSizeLookup(new SpanSizeLookup(Context, adapter));
            recyclerView.SetLayoutManager(layoutManager);
        }

        /// <summary>
        /// Copies the first VisibleCount items, or fewer, into a new list; null becomes an empty
        /// list. Example: 11 results give a 10-item list, and 4 results give 4.
        /// </summary>
        private List<T> GetElementsForShowing<T>(IReadOnlyList<T> collection, bool isGridLayout = false) {
            var ret = new List<T>();
            if (collection == null)
                return ret;

            // Grid and list sections are both cut at VisibleCount.
            var count = (isGridLayout ? VisibleCount : VisibleCount);
            for (int i = 0; i < Math.Min(collection.Count, count); i++)
                ret.Add(collection[i]);

            return ret;
        }

        /// <summary>
        /// Shows the no-result image and text when the checked category of the given source has no
        /// results for a non-empty keyword.
        /// </summary>
        private void ToggleNoResultsImage(bool isLocal) {
            // Gives -1 when no button is checked, which leaves count at 0.
            var viewTypeIndex = viewTypes.FindIndex(button => button.Checked);
            var count = 0;

            if (isLocal) {
                switch (viewTypeIndex) {
                    case 0: count = songs?.Count ?? 0; break;
                    case 1: count = artists?.Count ?? 0; break;
                    case 2: count = albums?.Count ?? 0; break;
                    case 3: count = genres?.Count ?? 0; break;
                    case 4: count = composers?.Count ?? 0; break;
                    case 5: count = conductors?.Count ?? 0; break;
                }
            }
            else {
                // Streaming has no categories at indexes 4 and 5, so those count as 0.
                switch (viewTypeIndex) {
                    case 0: count = streamingSongs?.Count ?? 0; break;
                    case 1: count = streamingArtists?.Count ?? 0; break;
                    case 2: count = streamingAlbums?.Count ?? 0; break;
                    case 3: count = streamingPlaylists?.Count ?? 0; break;
                }
            }

            // Runs the view changes through RunOnUiThread.
            Activity.RunOnUiThread(delegate {
                // An empty field does not show the no-result views, even with a count of 0.
                if (count == 0 && !string.IsNullOrEmpty(keyword)) {
                    noResultImage.Visibility = ViewStates.Visible;
                    noResultDescription.Visibility = ViewStates.Visible;
                }
                else {
                    noResultImage.Visibility = ViewStates.Gone;
                    noResultDescription.Visibility = ViewStates.Gone;
                }
            });
        }

        /// <summary>
        /// At most one of the ten lists ends up visible: the one matching the checked index and the
        /// source. Example: streaming with index 2 shows only streamingAlbumRecyclerView; streaming
        /// with index 4 or 5, or index -1, shows none.
        /// </summary>
        private void ToggleVisibilityByService(bool isLocal) {
            var index = viewTypes.FindIndex(button => button.Checked);
            songRecyclerView.Visibility = isLocal && index == 0 ? ViewStates.Visible : ViewStates.Gone;
            artistRecyclerView.Visibility = isLocal && index == 1 ? ViewStates.Visible : ViewStates.Gone;
            albumRecyclerView.Visibility = isLocal && index == 2 ? ViewStates.Visible : ViewStates.Gone;
            genreRecyclerView.Visibility = isLocal && index == 3 ? ViewStates.Visible : ViewStates.Gone;
            composerRecyclerView.Visibility = isLocal && index == 4 ? ViewStates.Visible : ViewStates.Gone;
            conductorRecyclerView.Visibility = isLocal && index == 5 ? ViewStates.Visible : ViewStates.Gone;

            var isStreaming = !isLocal;
            streamingSongRecyclerView.Visibility = isStreaming && index == 0 ? ViewStates.Visible : ViewStates.Gone;
            streamingArtistRecyclerView.Visibility = isStreaming && index == 1 ? ViewStates.Visible : ViewStates.Gone;
            streamingAlbumRecyclerView.Visibility = isStreaming && index == 2 ? ViewStates.Visible : ViewStates.Gone;
            streamingPlaylistRecyclerView.Visibility = isStreaming && index == 3 ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Fits the category buttons to a service. The fourth button is relabelled, buttons 5 and 6
        /// show only for local content, and button 4 shows for local content or services with
        /// HasAlbumArtist.
        /// </summary>
        private void UpdateViewType(ContentType serviceType) {
            // Skipped until InitViewTypeFilters has found the buttons.
            if (view4 == null || view5 == null || view6 == null)
                return;

            var isLocal = serviceType == ContentType.LocalContents;
            // The fourth button is shared: for local content it shows genres, for streaming
            // services it shows playlists.
            var view4Text = GetString(isLocal ? Resource.String.s_TV_genres : Resource.String.s_TV_playlists);
            view4.TextOff = view4.TextOn = view4Text;
            view4.Text = view4Text;

            // Tracks a checked button that is being hidden; each hidden button lowers it by one
            // step.
            var index = -1;

            view6.Visibility = isLocal ? ViewStates.Visible : ViewStates.Gone;
            if (!isLocal && view6.Checked)
                index = 5;

            view5.Visibility = isLocal ? ViewStates.Visible : ViewStates.Gone;
            if (!isLocal)
            {
                if (view5.Checked || index == 5)
                    index = 4;
            }

            var isVisibleView4 = isLocal || serviceType.GetCapability().HasFlag(StreamingServiceFeatures.HasAlbumArtist);
            view4.Visibility = isVisibleView4 ? ViewStates.Visible : ViewStates.Gone;
            if (!isVisibleView4) {
                if (view4.Checked || index == 4) {
                    index = 3;
                }
            }

            // Example: a streaming service without HasAlbumArtist while view6 is checked. Index
            // goes 5, then 4 (view5 hidden), then 3 (view4 hidden), and viewTypes[2], the album
            // button, is touched. With HasAlbumArtist it stops at 4 and touches viewTypes[3]. A
            // value of -1 means no checked button was hidden.
            if (index != -1)
                viewTypes[index - 1].TouchView();
        }

        /// <summary>
        /// Turns a button index into a category. Any index outside 0 to 5, such as -1, gives None,
        /// which SearchView_QueryTextChange treats as having no suggestions.
        /// </summary>
        private EViewType GetViewTypeFromIndex(int index) {
            switch (index) {
                case 0: return EViewType.Song;
                case 1: return EViewType.Artist;
                case 2: return EViewType.Album;
                // Button 3 means Genre for local content and Playlist for streaming, matching the
                // relabelling in UpdateViewType.
                case 3: return _currentService == ContentType.LocalContents ? EViewType.Genre : EViewType.Playlist;
                case 4: return EViewType.Composer;
                case 5: return EViewType.Conductor;
            }

            return EViewType.None;
        }

        /// <summary>
        /// Puts a keyword first in the selected type's recent list and saves it. A repeat moves to
        /// the front instead of appearing twice.
        /// </summary>
        private void AddToRecentKeywords(string keyword) {
            var settings = UserSetting.Setting.App;
            // The map to save is read from settings, while the list edited below comes from the
            // in-memory map.
            var map = settings.Get(FieldsForAppConfig.search_recentKeywords_map, new Dictionary<EViewType, List<string>>());
            var type = _selectedViewType;
            // Takes the in-memory list for the type, so an existing list is edited in place; a
            // missing type starts a new list.
            var keywords = _allViewTypeKeywords.ContainsKey(type) ? _allViewTypeKeywords[type] : new List<string>();
            if (!string.IsNullOrEmpty(keyword)) {
                if (keywords.Contains(keyword))
                    keywords.Remove(keyword);

                // Keeps at most four entries: with four stored, the last one is dropped before the
                // new one goes first. Example: [a,b,c,d] plus e gives [e,a,b,c]; [a,b,c] plus b
                // gives [b,a,c].
                if (keywords.Count > 3)
                    keywords.Remove(keywords[keywords.Count - 1]);

                keywords.Insert(0, keyword);
            }

            // The list is written into the map read from settings, and that map is saved. An empty
            // keyword saves the list unchanged.
            map[type] = keywords;
            settings.Set(FieldsForAppConfig.search_recentKeywords_map, map);
        }

        /// <summary>
        /// When the player disconnects, every result list is emptied by removing its adapter, and
        /// pushed child pages are popped. This runs through RunOnUiThread because it touches views.
        /// </summary>
        private void OnTalvoraDisconnected(object sender, EventArgs e) {
            var recyclerViews = new[] {
                songRecyclerView,
                artistRecyclerView,
                albumRecyclerView,
                genreRecyclerView,
                composerRecyclerView,
                conductorRecyclerView,
                streamingSongRecyclerView,
                streamingArtistRecyclerView,
                streamingAlbumRecyclerView,
                streamingPlaylistRecyclerView
            };
            Activity.RunOnUiThread(() => {
                foreach (var recyclerView in recyclerViews)
                    recyclerView.SetAdapter(null);

                this.PopBackStack(ChildFragmentManager);
            });
        }
    }
}

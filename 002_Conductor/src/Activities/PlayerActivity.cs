/*
 * Drives the full-screen now-playing screen, mirroring the connected player's status and sending
 * playback commands back to its controller. OnCreate wires the views and handlers and calls Init,
 * which takes the current connection's status and controller and subscribes to the status object's
 * property changes. OnResume and OnTalvoraConnected redraw everything through UpdateUI. Status
 * property events redraw only the affected control, and song-change events redraw the summary,
 * cover, lyrics and rating. Transport commands pass through MPDActionsIsReady, which holds a
 * CommandEnabled flag; a timer callback sets it back to true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Fragment.App;
using AndroidX.Transitions;
using AndroidX.ViewPager.Widget;
using Talvora.Core;
using Talvora.Core.Contents;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Data.DB;
using Talvora.Core.Data.Services;
using Talvora.Core.Player;
using Talvora.Core.Utility;
using Bumptech.Glide;
using Conductor.Adapters;
using Conductor.Fragments;
using Conductor.UI;
using Conductor.Util;
using Google.Android.Material.Tabs;
using Fragment = AndroidX.Fragment.App.Fragment;
using ServiceManager = Talvora.Core.Data.Services.ServiceManager;

namespace Conductor.Activities
{
    [Activity(Label = "PlayerActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public partial class PlayerActivity : TalvoraBaseActivity
    {
        #region fields
        
        /// <summary>
        /// The artwork container and the two constraint sets that OnCoverClicked switches between;
        /// InitCoverUI fills all three before the first toggle can happen.
        /// </summary>
        private ConstraintLayout constraintLayout;
        private ConstraintSet normal;
        private ConstraintSet expanded;
        private ImageView play;
        private ImageView previous;
        private ImageView next;
        private ImageView shuffle;
        private ImageView repeat;
        private ViewPager viewPager;
        private TabLayout tabLayout;
        private ImageView backgroundCover;
        private ImageView more;
        private ImageView close;
        private TextView title;
        private TextView detail;
        private TextView albumTitle;
        private Button lyric;
        private SeekBar seekBar;
        private TextView elapsed;
        private TextView duration;
        private ImageView mqa;
        private TextView dataContainer;
        private RatingBar ratingBar;
        private ImageView favoriteImage;
        /// <summary>
        /// Each pager entry pairs a fragment with a tab title; both titles are null, so the tabs
        /// show no text. The backPage tuple is added to and removed from pages by EnableViewPager
        /// and DisableViewPager.
        /// </summary>
        private (Fragment fragment, Java.Lang.ICharSequence title) frontPage;
        private (Fragment fragment, Java.Lang.ICharSequence title) backPage;
        private ITalvora talvora;
        private ITalvoraStatus status;
        private IPlayerController controller;
        /// <summary>
        /// Set when a pause is requested, so InitPlay and InitProgress stop redrawing the play icon
        /// and the progress bar. Play, Next and Previous clear it.
        /// </summary>
        private bool lockUI;
        /// <summary>
        /// True while the expanded cover layout is applied. InitCoverUI and InitFavorite read it,
        /// and OnCoverClicked flips it.
        /// </summary>
        private bool isCoverUI = false;
        private Timer timer;
        /// <summary>
        /// This list is handed to every adapter built here, so adding or removing backPage changes
        /// what a new adapter shows.
        /// </summary>
        private List<(Fragment fragment, Java.Lang.ICharSequence title)> pages;
        private BaseViewPagerAdapter adapter;
        private CoverFragment frontPageFragment;
        private CoverFragment backPageFragment;
        /// <summary>
        /// Read and cleared by MPDActionsIsReady. The timer callback in OnCreate sets it to true,
        /// which throttles repeated transport commands.
        /// </summary>
        public bool CommandEnabled { get; private set; }
        /// <summary>
        /// Static handle to the live screen. OnDestroy clears it only when it still points at the
        /// instance being destroyed, so an older instance cannot erase a newer one.
        /// </summary>
        public static PlayerActivity Instance { get; set; }
        #endregion

        #region Activity events
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_player);
            Instance = this;
            // Commands stay disabled until this timer first fires its callback, which enables
            // CommandEnabled.
            timer = new Timer(1000, () =>
            {
                CommandEnabled = true;
            });
            timer.Start();

            // The fullscreen flag and the hidden status bar visibility together remove the system
            // status bar from this screen.
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            Window.DecorView.SystemUiVisibility = StatusBarVisibility.Hidden;
            
            more = FindViewById<ImageView>(Resource.Id.more);
            more.Click += More_Click;
            close = FindViewById<ImageView>(Resource.Id.close);
            close.Click += Close_Click;
            title = FindViewById<TextView>(Resource.Id.currentsongTextview);
            detail = FindViewById<TextView>(Resource.Id.currentsongArtistAlbum);
            albumTitle = FindViewById<TextView>(Resource.Id.currentsongAlbum);
            lyric = FindViewById<Button>(Resource.Id.currentsongLyrics);
            lyric.Click += Lyric_Click;
            viewPager = FindViewById<ViewPager>(Resource.Id.view_pager);
            viewPager.PageSelected += ViewPager_PageSelected;
            tabLayout = FindViewById<TabLayout>(Resource.Id.tab_layout);
            // Both pages use the same fragment type, distinguished by Usage. InitCover always
            // gives the front fragment the current song, and gives the back fragment the song only
            // when a back image exists.
            frontPageFragment = new CoverFragment {Usage = CoverUtil.CoverType.Front};
            backPageFragment = new CoverFragment {Usage = CoverUtil.CoverType.Back};
            frontPage = (frontPageFragment, null);
            backPage = (backPageFragment, null);
            // The pager starts with two pages. InitCover later drops the back page whenever the
            // song has no back cover.
            pages = new List<(Fragment fragment, Java.Lang.ICharSequence title)>
                        {frontPage, backPage};
            adapter = new BaseViewPagerAdapter(pages, this.SupportFragmentManager);
            viewPager.Adapter = adapter;
            // Passing true makes the tabs follow adapter changes, which matters because the
            // adapter is replaced whenever pages change.
            tabLayout.SetupWithViewPager(viewPager, true);

            backgroundCover = FindViewById<ImageView>(Resource.Id.backgroundCover);
            mqa = FindViewById<ImageView>(Resource.Id.mqa_icon);
            dataContainer = FindViewById<TextView>(Resource.Id.data_container);
            // A TextView scrolls as a marquee only while it is selected, so the song data line is
            // selected from the start.
            dataContainer.Selected = true;
            ratingBar = FindViewById<RatingBar>(Resource.Id.ratingBar);
            ratingBar.RatingBarChange += RatingBar_RatingBarChange;
            favoriteImage = FindViewById<ImageView>(Resource.Id.favorite);
            favoriteImage.Click += FavoriteImage_Click;

            seekBar = FindViewById<SeekBar>(Resource.Id.seekbar);
            seekBar.ProgressChanged += SeekBar_ProgressChanged;
            seekBar.StopTrackingTouch += SeekBar_StopTrackingTouch;
            elapsed = FindViewById<TextView>(Resource.Id.elapsed);
            duration = FindViewById<TextView>(Resource.Id.duration);
            play = FindViewById<ImageView>(Resource.Id.play);
            play.Click += Play_Click;
            previous = FindViewById<ImageView>(Resource.Id.previous);
            previous.Click += Previous_Click;
            next = FindViewById<ImageView>(Resource.Id.next);
            next.Click += Next_Click;
            shuffle = FindViewById<ImageView>(Resource.Id.shuffle);
            shuffle.Click += Shuffle_Click;
            repeat = FindViewById<ImageView>(Resource.Id.repeat);
            repeat.Click += Repeat_Click;
            // Init may leave talvora, status and controller null when nothing is connected yet.
            // Every handler checks for null before use.
            Init();
            // These subscriptions come after Init, so a connection event that arrives later runs
            // Init and UpdateUI again through OnTalvoraConnected.
            TalvoraHelper.TalvoraConnected += OnTalvoraConnected;
            TalvoraHelper.SongChanged += OnCurrentSongChanged;
            TalvoraHelper.TalvoraDisconnected += OnTalvoraDisconnected;
        }
        /// <summary>
        /// Called again from OnTalvoraConnected. It subscribes to the status object of the current
        /// connection.
        /// </summary>
        private void Init()
        {
            // With no connection yet, the early return leaves status and controller as they were,
            // and the Init* methods then draw their empty defaults.
            talvora = TalvoraHelper.CurrentTalvora;
            if (talvora == null)
                return;
            status = talvora.Status;
            controller = talvora.Controller;
            // This subscription feeds Status_PropertyChanged, which redraws single controls as
            // individual properties change.
            status.PropertyChanged += Status_PropertyChanged;
        }
        private void UpdateUI()
        {
			// InitCoverUI must run before OnCoverClicked can be used, since it creates the
			// constraint sets the toggle applies.
			InitCoverUI();
            InitPlay(status);
            InitProgress(status);
            InitShuffle(status);
            InitRepeat(status);
            // Every Init* call here accepts a null status or song. A null status gives a play
            // icon, zero progress, dimmed shuffle and repeat, and an empty summary.
            var currentSong = status?.CurrentSong;
            InitSummary(currentSong, status?.MQADecodingStatus);
            InitCover(currentSong);
            InitLyrics(currentSong);
            InitFavorite(currentSong);
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // A newer instance may already have replaced Instance, and in that case it is left
            // alone.
            if (Instance == this)
                Instance = null;
            timer.Cancel();
            if (talvora != null)
                status.PropertyChanged -= Status_PropertyChanged;
            TalvoraHelper.TalvoraConnected -= OnTalvoraConnected;
            TalvoraHelper.SongChanged -= OnCurrentSongChanged;
            TalvoraHelper.TalvoraDisconnected -= OnTalvoraDisconnected;
        }
        private bool MPDActionsIsReady()
        {
            // Both objects are needed because every caller reads status and then sends commands
            // through controller.
            if (controller == null || status == null)
                return false;
            if (CommandEnabled == false)
                return false;
            // Clearing the flag means a second tap before the timer callback runs is ignored.
            CommandEnabled = false;
            return true;
        }
        #endregion

        #region Events
        private void FavoriteImage_Click(object sender, EventArgs e)
        {
            if (status == null)
				return;
			if (controller == null)
				return;

            // Only streaming tracks have a favorite toggle. The icon for the new state is drawn
            // before SetFavorite is called, so the image changes at once.
            if (status.CurrentSong is IStreamingTrack streamingTrack)
            {
                Glide.With(this).Load(ResourceHelper.GetStreamingFavoriteIcon(streamingTrack.ServiceType, !streamingTrack.IsFavorite)).Into(favoriteImage);
                streamingTrack.SetFavorite(!streamingTrack.IsFavorite);
            }
        }
        private void RatingBar_RatingBarChange(object sender, RatingBar.RatingBarChangeEventArgs e)
        {
			if (status == null)
                return;

            IPlayableItem song = status.CurrentSong;
            // Setting Rating from code in InitFavorite also raises this event with FromUser false,
            // so only a user's touch writes to the track.
            if (e.FromUser)
            {
                // The cast drops the fraction: a rating of 3.5 from the bar is stored as 3.
                if (song is PlayingTrackFromDB track)
                    track.Rating = (byte)e.Rating;
            }
        }
        private void Lyric_Click(object sender, EventArgs e)
        {
            var intent = new Intent(ApplicationContext, typeof(LyricsActivity));
            StartActivity(intent);
        }
        private void ViewPager_PageSelected(object sender, ViewPager.PageSelectedEventArgs e)
        {
            Log.Debug(nameof(PlayerActivity), $"page selected: {e.Position}");
            // The page's own Song is assigned back to itself. Any refresh that results happens in
            // that property's setter.
            if (e.Position == 0)
            {
                IPlayableItem s = frontPageFragment.Song;
                frontPageFragment.Song = s;
            }
            else if (e.Position == 1)
            {
                IPlayableItem s = backPageFragment.Song;
                backPageFragment.Song = s;
            }
        }
        public void OnCoverClicked()
        {
            IPlayableItem item = status?.CurrentSong;
            if (isCoverUI)
            {
                // Each direction animates the change of constraints before it is applied.
                TransitionManager.BeginDelayedTransition(constraintLayout);
                normal.ApplyTo(constraintLayout);
                // Returning to the normal layout checks again whether the lyrics button should
                // show.
                InitLyrics(item);
                isCoverUI = false;
            }
            else
            {
                TransitionManager.BeginDelayedTransition(constraintLayout);
                expanded.ApplyTo(constraintLayout);
                isCoverUI = true;
            }
            // InitFavorite hides both the rating bar and the favorite icon while the cover view is
            // active, so it runs after isCoverUI has changed.
            InitFavorite(item);
            InitCover(item);
        }
        #endregion

        #region UIEvents
        /// <summary>
        /// The normal set is cloned from the live layout and the expanded set from a separate
        /// layout resource. This runs on every resume; in cover view the live layout is the
        /// expanded one, so the normal set cloned before is kept.
        /// </summary>
        private void InitCoverUI()
        {
            if (isCoverUI)
                return;
            constraintLayout = base.FindViewById<ConstraintLayout>(Resource.Id.artworkCoverContainer);
            normal = new ConstraintSet();
            normal.Clone(constraintLayout);
            expanded = new ConstraintSet();
            expanded.Clone(this, Resource.Layout.expanded_player_layout);
        }
        private void More_Click(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(PlayerDetailActivity));
            StartActivity(intent);
        }
        private void Repeat_Click(object sender, EventArgs e)
        {
            if (!MPDActionsIsReady())
                return;
            var optionForRepeat = controller.NextRepeatModeWithDialog(this);
            // Off and All share one icon and differ only in opacity: Off is drawn at half alpha.
            repeat.Alpha = optionForRepeat == OptionForRepeat.Off ? 0.5f: 1;
            switch (optionForRepeat)
            {
                case OptionForRepeat.Off:
                    repeat.SetImageResource(Resource.Drawable.ic_repeat_all);
                    break;
                case OptionForRepeat.All:
                    repeat.SetImageResource(Resource.Drawable.ic_repeat_all);
                    break;
                case OptionForRepeat.Single:
                    repeat.SetImageResource(Resource.Drawable.ic_repeat_no_all);
                    break;
                case OptionForRepeat.ContextSingle:
                    repeat.SetImageResource(Resource.Drawable.ic_repeat_track);
                    break;
                default:
                    // Any repeat mode outside the four handled ones throws here, whereas
                    // InitRepeat silently ignores such a value.
                    throw new ArgumentOutOfRangeException("option");
            }
        }
        private void Shuffle_Click(object sender, EventArgs e)
        {
            if (!MPDActionsIsReady())
                return;
            // The controller returns the new random state, and the icon is dimmed to 0.5 when
            // random is off.
            bool shuffleIsChecked = controller.ToggleRandomWithDialog(this);
            shuffle.Alpha = shuffleIsChecked == false ? 0.5f : 1;
        }
        private void SeekBar_StopTrackingTouch(object sender, SeekBar.StopTrackingTouchEventArgs e)
        {
            if (controller == null)
                return;
            // A seek is sent only when the finger lifts. Changes made while dragging just update
            // the elapsed label.
            controller.SeekCurrent(e.SeekBar.Progress);
        }
        private void SeekBar_ProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            // This fires both when the user drags and when InitProgress sets Progress, so the
            // label always follows the bar.
            elapsed.Text = TimeSpanUtils.ToTimeString(e.Progress);
        }
        private void Next_Click(object sender, EventArgs e)
        {
            if (!MPDActionsIsReady())
                return;
            lockUI = false;
            // A paused player is resumed first, so the next track starts playing rather than
            // staying paused.
            if (status.State == PlayState.Paused)
                controller.Play();
            controller.Next();
        }
        private void Previous_Click(object sender, EventArgs e)
        {
            if (!MPDActionsIsReady())
                return;
            lockUI = false;
            if (status.State == PlayState.Paused)
                controller.Play();
            // At 4 or less into the track it goes to the previous one: for example, elapsed 3
            // calls Previous, while elapsed 10 restarts the current song by seeking to 0.
            if (status.Elapsed <= 4)
                controller.Previous();
            else
                controller.SeekCurrent(0);
        }
        private async void Play_Click(object sender, EventArgs e)
        {
            if (!MPDActionsIsReady())
                return;
            // For this service status a yes/no dialog is shown, and the handler waits on the
            // completion source until a button is pressed.
            if (status.ServiceStatus == "CONCURERENT")
            {
                var completionSource = new TaskCompletionSource<bool>();
                DialogBuilder.Create(this)
                             .SetTitle(status.CurrentSong?.ServiceType.GetName())
                             .SetMessage("고객님의 ID로 지금 다른 기기에서 스트리밍 이용 중입니다.\n" +
                                         "현재 기기에서 스트리밍 하시면 다른 기기의 스트리밍이 중단됩니다.\n" +
                                        "현재 기기에서 스트리밍 하시겠습니까?")
                             .SetPositiveButton("예", (_s, _e) => { completionSource.TrySetResult(true); }
                             )
                             .SetNegativeButton("아니요", (_s, _e) => { completionSource.TrySetResult(false); })
                             .Show();
                // Pressing the negative button sets false, so no play or pause is sent.
                if (await completionSource.Task == false)
                    return;
            }

            await TogglePlay();
        }
        #endregion
        
        #region MPD
        private async Task TogglePlay()
        {
            // A player that is Playing or NotRunning is paused, and one that is Paused or Stopped
            // is played. The icon is changed before the request is awaited behind a please-wait
            // dialog.
            if (status.State == PlayState.Playing ||  status.State == PlayState.NotRunning)
            {
                play.SetImageResource(Resource.Drawable.ic_play);
                // Locking keeps status updates from redrawing the play icon and progress after a
                // pause; the next Play, Next or Previous unlocks it.
                lockUI = true;
                await ActivityHelper.RunOnBackgroundWithDialog(this, controller.Pause(),
                                                               Resource.String.title_please_wait);
            }
            else if (status.State == PlayState.Paused ||  status.State == PlayState.Stopped)
            {
                play.SetImageResource(Resource.Drawable.ic_pause);
                lockUI = false;
                await ActivityHelper.RunOnBackgroundWithDialog(this, controller.Play(),
                                                               Resource.String.title_please_wait);
            }
        }
        private void InitProgress(ITalvoraStatus status)
        {
            if (lockUI)
                return;
            // A null status gives zeros, so both labels show zero time and the bar is empty.
            var duration = status?.Duration ?? 0;
            var elapsed = status?.Elapsed ?? 0;

            this.elapsed.Text = TimeSpanUtils.ToTimeString(elapsed);
            // The duration label shows the time remaining with a minus sign: with duration 240 and
            // elapsed 60 it shows "-" followed by the text for 180.
            this.duration.Text = '-' + TimeSpanUtils.ToTimeString(duration - elapsed);
            seekBar.Max = duration;
            seekBar.Progress = elapsed;
        }
        private void InitSummary(IPlayableItem song, OptionsMQADecodingStatus? mqaStatus)
        {
            title.Text = song?.Title;
            detail.Text = song?.ArtistName ?? GetString(Resource.String.unknownArtist);
            albumTitle.Text = song?.AlbumTitle;

            // The data line is rebuilt from scratch on every call. Clearing also hides the MQA
            // icon until InitMQAStatus shows it again.
            ClearSongData();
            if (song == null)
                return;
            //container format
            string containerformat = song.ContainerFormat.ToUpper();
            AppendSongData(containerformat);

            // DSF and DFF files show only a DSD rate, so a BitWidth of 64 gives "DSD64". A
            // BitWidth of 0 returns before the file size is added.
            if (containerformat == "DSF" ||
                containerformat == "DFF")
            {
                //bitformat
                if (song.BitWidth == 0) return;
                string bitWidth = $"DSD{song.BitWidth}";
                AppendSongData(bitWidth);
            }
            else
            {
                // MQA flags, the genre and bitrate, or a Tidal quality label are appended in that
                // order, followed by the bit depth. A database FLAC track could read "FLAC · Jazz
                // · 900kbps · 24bit" followed by its size.
                if (mqaStatus != null)
                    InitMQAStatus(mqaStatus.Value);
                if (song is PlayingTrackFromDB track)
                {
                    // An unknown genre becomes an empty string, and AppendSongData skips it.
                    var genreName = talvora.GenreManager.GetGenreBySongID(track.dbID)?.Name ?? string.Empty;
                    AppendSongData(genreName);
                    var bitrate = song.Bitrate + "kbps";
                    AppendSongData(bitrate);
                }
                else if (song is IStreamingTrack stream)
                {
                    if (stream.ServiceType == ContentType.Tidal)
                    {
                        // For Tidal streams the currently selected streaming quality setting is
                        // shown, not a value taken from the track.
                        var quality = ServiceManager.it[ContentType.Tidal].SelectedStreamingQuality;
                        AppendSongData(quality);
                    }
                }

                //bitformat
                if (song.BitWidth != 0)
                {
                    string bitFormat = $"{song.BitWidth}bit";
                    AppendSongData(bitFormat);
                }
            }

            //size
            long size = song.FileSize;
            // A size of zero or less adds nothing.
            if (size > 0)
            {
                string sizeString = Talvora.Core.Utility.ByteConverter.ToSize(size);
                AppendSongData(sizeString);
            }
        }
        private void InitMQAStatus(OptionsMQADecodingStatus mqaStatus)
        {
            // Studio is checked before Authentication, so a status carrying both flags is shown as
            // Studio.
            if (mqaStatus.HasFlag(OptionsMQADecodingStatus.Studio))
            {
                mqa.Visibility = ViewStates.Visible;
            }
            else if (mqaStatus.HasFlag(OptionsMQADecodingStatus.Authentication))
            {
                //fake라는 표시가 필요할수 도있지만 불명료 해질 가능성이 있음
                mqa.Visibility = ViewStates.Visible;
            }
            else
            {
                //sd
                var sampling = PlayerHelper.GetSamplingRate(status.SamplingRate);
                // With neither flag set, the sampling rate from the status is shown and the MQA
                // icon stays hidden, as ClearSongData left it.
                AppendSongData(sampling);
                return;
            }

            // The multiplier flags are tested from _2X upward and the first match wins. Studio
            // uses the 48 kHz family and Authentication uses the 44.1 kHz family, so _4X gives
            // 96kHz or 88.2kHz.
            if (mqaStatus.HasFlag(OptionsMQADecodingStatus.Studio))
            {
                Glide.With(this).Load(Resource.Drawable.icon_mqa_studio_no_outline).Into(mqa);
                if (mqaStatus.HasFlag(OptionsMQADecodingStatus._2X))
                {
                    AppendSongData("48kHz");
                }
                else if (mqaStatus.HasFlag(OptionsMQADecodingStatus._4X))
                {
                    AppendSongData("96kHz");
                }
                else if (mqaStatus.HasFlag(OptionsMQADecodingStatus._8X))
                {
                    AppendSongData("192kHz");
                }
                else if (mqaStatus.HasFlag(OptionsMQADecodingStatus._16X))
                {
                    AppendSongData("384kHz");
                }
            }
            else if (mqaStatus.HasFlag(OptionsMQADecodingStatus.Authentication))
            {
                Glide.With(this).Load(Resource.Drawable.icon_mqa_studio_no_colored).Into(mqa);
                if (mqaStatus.HasFlag(OptionsMQADecodingStatus._2X))
                {
                    AppendSongData("44.1kHz");
                }
                else if (mqaStatus.HasFlag(OptionsMQADecodingStatus._4X))
                {
                    AppendSongData("88.2kHz");
                }
                else if (mqaStatus.HasFlag(OptionsMQADecodingStatus._8X))
                {
                    AppendSongData("176.4kHz");
                }
                else if (mqaStatus.HasFlag(OptionsMQADecodingStatus._16X))
                {
                    AppendSongData("352.8kHz");
                }
            }
        }
        private void ClearSongData()
        {
            dataContainer.Text = string.Empty;
            mqa.Visibility = ViewStates.Invisible;
        }
        private void AppendSongData(string data)
        {
            // A null or empty item adds no stray separator.
            if (string.IsNullOrEmpty(data))
                return;

            // Items after the first are joined with " · ", so appending "FLAC" and then "24bit"
            // gives "FLAC · 24bit".
            if (string.IsNullOrEmpty(dataContainer.Text))
            {
                dataContainer.Text += data;
            }
            else
            {
                dataContainer.Text += " · " + data;
            }

        }
        private void InitFavorite(IPlayableItem song)
        {
            // In cover view, and when there is no song, both controls are hidden.
            if (isCoverUI == true)
            {
                ratingBar.Visibility = ViewStates.Gone;
                favoriteImage.Visibility = ViewStates.Gone;
                return;
            }
            if (song == null)
            {
                ratingBar.Visibility = ViewStates.Gone;
                favoriteImage.Visibility = ViewStates.Gone;
                return;
            }
            // Only music-library tracks from the database show the star rating.
            if (song.ServiceType == ContentType.Music)
            {
                if (song is PlayingTrackFromDB track)
                {
                    ratingBar.Visibility = ViewStates.Visible;
                    favoriteImage.Visibility = ViewStates.Gone;
                    ratingBar.Rating = track.Rating;
                    return;
                }
            }
            // Streaming tracks show the favorite icon for their current state. Any other kind of
            // song leaves both controls as they were.
            if (song is IStreamingTrack streamingTrack)
            {
                ratingBar.Visibility = ViewStates.Gone;
                favoriteImage.Visibility = ViewStates.Visible;
                Glide.With(this).Load(ResourceHelper.GetStreamingFavoriteIcon(streamingTrack.ServiceType, streamingTrack.IsFavorite)).Into(favoriteImage);
            }
        }
        private void InitPlay(ITalvoraStatus status)
        {
            if (lockUI)
                return;
            // A null status, or any state other than Playing, shows the play icon.
            if (status == null || status.State != PlayState.Playing)
            {
                play.SetImageResource(Resource.Drawable.ic_play);
            }
            else
            {
                play.SetImageResource(Resource.Drawable.ic_pause);
            }
        }
        private void InitShuffle(ITalvoraStatus status)
        {
            if (status != null && status.IsRandom)
            {
                shuffle.Alpha = 1;
            }
            else
            {
                shuffle.Alpha = 0.5f;
            }

        }
        private void InitRepeat(ITalvoraStatus status)
        {
            // A null status is treated as Off. A mode outside the four cases leaves the icon
            // unchanged.
            switch (status?.RepeatMode ?? OptionForRepeat.Off)
            {
                case OptionForRepeat.Off:
                    repeat.Alpha = 0.5f;
                    repeat.SetImageResource(Resource.Drawable.ic_repeat_all);
                    break;
                case OptionForRepeat.All:
                    repeat.Alpha = 1;
                    repeat.SetImageResource(Resource.Drawable.ic_repeat_all);
                    break;
                case OptionForRepeat.Single:
                    repeat.Alpha = 1;
                    repeat.SetImageResource(Resource.Drawable.ic_repeat_no_all);
                    break;
                case OptionForRepeat.ContextSingle:
                    repeat.Alpha = 1;
                    repeat.SetImageResource(Resource.Drawable.ic_repeat_track);
                    break;
                default:
                    return;
            }
        }
		private async Task InitLyrics(IPlayableItem song)
		{
			if (song == null)
				return;
			// The lyrics button is shown only when lyrics exist. It becomes Invisible rather than
			// Gone, so its space in the layout is kept.
			var lyrics = await song.GetLyricsAsync(talvora.SongManager);
			lyric.Visibility = string.IsNullOrEmpty(lyrics) ? ViewStates.Invisible : ViewStates.Visible;
		}
		#endregion

		#region MPDEvents
        private void Status_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender and the property name are captured before switching to the UI thread,
            // because views may only be touched there.
            var status = (ITalvoraStatus)sender;
            var name = e.PropertyName;
            RunOnUiThread(() =>
            {
                // Events can arrive after the screen starts closing, and in that case nothing is
                // drawn.
                if (this.IsFinishing || this.IsDestroyed)
                    return;
                // Only five properties are handled here. Song changes come through
                // OnCurrentSongChanged instead.
                switch (name)
                {
                    case nameof(status.RepeatMode):
                        InitRepeat(status);
                        break;
                    case nameof(status.IsRandom):
                        InitShuffle(status);
                        break;
                    case nameof(status.State):
                        InitPlay(status);
                        break;
                    case nameof(status.Elapsed):
                        InitProgress(status);
                        break;
                    case nameof(status.MQADecodingStatus):
                        InitSummary(status.CurrentSong, status.MQADecodingStatus);
                        break;
                    default:
                        return;
                }
            });
        }
        private void OnCurrentSongChanged(object sender, SongChangedEventArgs e)
        {
            RunOnUiThread(() =>
            {
                if (this.IsFinishing || this.IsDestroyed)
                    return;
                var song = e.Song;
                // The MQA status is read from the stored status field, while the song comes from
                // the event.
                InitSummary(song, status.MQADecodingStatus);
                InitCover(song);
                InitLyrics(song);
                InitFavorite(song);
            });
        }
        #endregion

        #region Pager
        private void EnableViewPager()
        {
            RunOnUiThread(() =>
            {
                // The dots are fully opaque only while a back page is available; DisableViewPager
                // makes them transparent.
                tabLayout.Alpha = 1f;
                // The check keeps the back page from being added twice when consecutive songs both
                // have back covers.
                if (pages.Contains(backPage) == false)
                {
                    pages.Add(backPage);
                }
                // A new adapter is built over the changed list and reattached, and the tabs are
                // set up again to match.
                adapter = new BaseViewPagerAdapter(pages, this.SupportFragmentManager);

                viewPager.Adapter = adapter;
                tabLayout.SetupWithViewPager(viewPager, true);

            });
        }
        private void DisableViewPager()
        {
            RunOnUiThread(() =>
            {
                // Removing the back page when it is already gone leaves the list unchanged, but
                // the adapter is still rebuilt.
                tabLayout.Alpha = 0f;
                pages.Remove(backPage);
                adapter = new BaseViewPagerAdapter(pages, this.SupportFragmentManager);

                viewPager.Adapter = adapter;
                tabLayout.SetupWithViewPager(viewPager, true);
            });
        }
        #endregion

        #region cover
        private async Task InitCover(IPlayableItem song)
        {
			// The front page always shows the current song, even when the song is null.
			frontPageFragment.Song = song;
            if (song is PlayingTrackFromDB track)
            {
                var albumManager = talvora?.AlbumManager;
                var album = albumManager?.GetAlbumByFilePath(song.ItemPath);
                // A back page is offered only for database tracks whose album is found by file
                // path and has a back image.
                if (album != null && albumManager != null &&
                    albumManager.HasImageForAlbumID(album.dbID, BackSide: true))
                {
                    backPageFragment.Song = song;
                    EnableViewPager();
                }
                else
                {
                    DisableViewPager();

                }
                var type = CoverUtil.CoverType.Front;
                // The blurred background follows the page being viewed: position 1 uses the back
                // cover, and any other position uses the front.
                switch (viewPager.CurrentItem)
                {
                    case 0:
                        type = CoverUtil.CoverType.Front;
                        break;
                    case 1:
                        type = CoverUtil.CoverType.Back;
                        break;
                }
                CoverUtil.FillCoverForLocal(track, null, backgroundCover, type);
            }
            else if (song is IStreamingTrack streamingTrack)
            {
                DisableViewPager();
                // Streaming tracks never have a back page. Their background is loaded at the L600
                // image size.
                await CoverUtil.FillCoverForStreaming(streamingTrack, null, backgroundCover, ImageSize.L600);
            }
            else
            {
                DisableViewPager();
                // For other items, the background is set only when FrontCover is a string. It is
                // loaded with a cross-fade and blurred.
                if (song?.FrontCover is string frontCover)
                    Glide.With(this).Load(frontCover).CrossFade().Blur().Into(backgroundCover);
            }
        }
        #endregion
        private void Close_Click(object sender, EventArgs e)
        {
            // Closing uses the normal back navigation rather than calling Finish directly.
            OnBackPressed();
        }
        protected override void OnResume()
        {
            base.OnResume();
            // Every resume redraws the whole screen, so changes made while the screen was in the
            // background are picked up.
            UpdateUI();
        }
        private void OnTalvoraConnected(object sender, EventArgs e)
        {
            // Init runs on the thread that raised the event, to rebind status and controller. The
            // redraw is then moved to the UI thread.
            Init();
            RunOnUiThread(() =>
            {
                if (this.IsFinishing || this.IsDestroyed)
                    return;
                UpdateUI();
            });
        }
    }
}

/*
 * Shows the lyrics screen for the song that is playing: a full-screen portrait view with title,
 * artist, a large background cover and the lyrics text. OnCreate fills these once from the current
 * song, then subscribes to song changes so that each new song repeats the same three steps:
 * summary, cover and lyrics. Lyrics load asynchronously, and the lyricsSong field lets only the
 * newest request write its result. The subscription is removed in OnDestroy.
 */
using Android.App;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using Talvora.Core.Contents;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Data.DB;
using Talvora.Core.Player;
using Talvora.Core.Utility;
using Conductor.Util;
using System;
using System.Timers;

namespace Conductor.Activities
{
    [Activity(Label = "LyricsActivity", ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait)]
    public class LyricsActivity : TalvoraBaseActivity
    {
        private ImageView backgroundCover;
        private TextView title;
        private TextView detail;
        private ImageView back;
        private ImageView close;
        private TextView lyricContainer;
        private IPlayableItem lyricsSong;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.lyrics);
            backgroundCover = FindViewById<ImageView>(Resource.Id.background_cover);
            
            title = FindViewById<TextView>(Resource.Id.title);
            title.Selected = true;
            detail = FindViewById<TextView>(Resource.Id.detail);

            back = FindViewById<ImageView>(Resource.Id.back);
            back.Click += Back_Click;
            close = FindViewById<ImageView>(Resource.Id.close);
            close.Click += Close_Click;

            lyricContainer = FindViewById<TextView>(Resource.Id.lyric_container);
            
            // Hides the status bar so the cover and lyrics use the whole screen.
            Window.SetFlags(Android.Views.WindowManagerFlags.Fullscreen, Android.Views.WindowManagerFlags.Fullscreen);
            Window.DecorView.SystemUiVisibility = Android.Views.StatusBarVisibility.Hidden;

            // Any missing link in this chain yields null, which the Init methods accept and turn
            // into empty or cleared views.
            var talvora = TalvoraHelper.CurrentTalvora;
            var song = talvora?.Status?.CurrentSong;
            var manager = talvora?.SongManager;
            
            InitSummary(song);
            InitCover(song);
            InitLyrics(song, manager);

            // Subscribed only after the first fill, so the screen is complete before change events
            // can redraw it.
            TalvoraHelper.SongChanged += OnCurrentSongChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The event is reached through the class name and so is static; without this removal
            // it would keep the destroyed activity alive and keep updating its views.
            TalvoraHelper.SongChanged -= OnCurrentSongChanged;
        }

        private void Close_Click(object sender, EventArgs e)
        {
            var intent = new Android.Content.Intent(this, typeof(MainActivity));
            // ClearTop returns to an existing MainActivity and finishes the activities above it,
            // including this one, instead of stacking a new copy.
            intent.AddFlags(Android.Content.ActivityFlags.ClearTop);
            StartActivity(intent);
        }

        private void Back_Click(object sender, EventArgs e)
        {
            Finish();
        }

        private void InitSummary(IPlayableItem song)
        {
            title.Text = song?.Title;
            // A missing artist shows the localized "unknown" text, while a missing title leaves
            // the field empty.
            detail.Text = song?.ArtistName ?? GetString(Resource.String.unknown);
        }

        /// <summary>
        /// Fire-and-forget: with no song or no manager the text is cleared to null rather than left
        /// showing the previous track's lyrics. Lyrics that arrive after a newer song's request
        /// are dropped.
        /// </summary>
        private async void InitLyrics(IPlayableItem song, ISongManager manager)
        {
            // Set before the await so that a later call can overwrite it. The check after the
            // await compares references, so the same song requested twice still counts as current.
            lyricsSong = song;
            var lyrics = (song != null && manager != null) ? await LyricsUtility.GetLyricsAsync(song, manager) : null;
            if (lyricsSong != song)
                return;
          
            lyricContainer.Text = lyrics;
        }

        private void OnCurrentSongChanged(object sender, SongChangedEventArgs e)
        {
            // View updates are marshalled to the UI thread, because Android views may only be
            // changed there.
            RunOnUiThread(() =>
            {
                InitSummary(e.Song);
                InitCover(e.Song);
                // The manager is read again at each change rather than cached from OnCreate.
                InitLyrics(e.Song, TalvoraHelper.CurrentTalvora?.SongManager);
            });
        }

        private void InitCover(IPlayableItem song)
        {
            if (song is PlayingTrackFromDB track)
            {
                CoverUtil.SetAlbumImage(backgroundCover, track, Talvora.Core.Contents.Streaming.ImageSize.Large, true);
                return;
            }
            else if (song is IStreamingTrack streamingTrack)
            {
                CoverUtil.FillCoverForStreaming(streamingTrack, null, backgroundCover, ImageSize.Large);
            }
            else
            {
                // Songs of neither kind clear the image, so the previous song's cover is not left
                // showing.
                GlideUtility.ClearImage(backgroundCover);
            }
        }
    }
}

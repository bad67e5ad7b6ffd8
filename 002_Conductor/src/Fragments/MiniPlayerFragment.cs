/*
 * Player bar state lives in the status and controller taken from the current ITalvora;
 * OnTalvoraChanged swaps them on connect and disconnect, redraws title, cover, play icon and
 * progress, and subscribes to status property changes. Those changes drive RefreshPlay,
 * InitProgress and RefreshSong, while SongChanged events and OnResume refresh the song directly.
 * RefreshSong and RefreshPlay post their view work through MainActivity.MainHandler. Button
 * handlers act only when both status and controller are present.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Talvora.Core;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Data.DB;
using Talvora.Core.Player;
using Conductor.Activities;
using Conductor.Util;
using Bumptech.Glide;

namespace Conductor.Fragments
{
	/// <summary>
	/// Compact player bar: current song, cover, progress and play, previous and next, kept in sync
	/// with the connected player through TalvoraHelper events.
	/// </summary>
	class MiniPlayerFragment : Fragment
	{
		ViewGroup playerContainer;
		TextView currentSongTitle, currentSongDetail;
		ProgressBar currentSongProgress;
		ImageView currentCover, playButtonImage, previous, next;
		ITalvora talvora;
		/// <summary>
		/// While true, RefreshSong and RefreshPlay skip their work; TogglePlay clears it.
		/// </summary>
		bool lockUI;
		ITalvoraStatus status;
		IPlayerController controller;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.fragment_mini_player, null);
			playerContainer = view.FindViewById<ViewGroup>(Resource.Id.player_container);
			playerContainer.Click += PlayerContainer_Click;
			currentSongTitle = view.FindViewById<TextView>(Resource.Id.current_song_title);
			currentSongTitle.Selected = true;
			currentSongDetail = view.FindViewById<TextView>(Resource.Id.current_song_detail);
			currentSongDetail.Selected = true;
			currentSongProgress = view.FindViewById<ProgressBar>(Resource.Id.current_song_progress);
			currentCover = view.FindViewById<ImageView>(Resource.Id.current_song_cover);
			playButtonImage = view.FindViewById<ImageView>(Resource.Id.play_button);
			playButtonImage.Click += PlayButton_Click;
			previous = view.FindViewById<ImageView>(Resource.Id.previous);
			previous.Click += Previous_Click;
			next = view.FindViewById<ImageView>(Resource.Id.next);
			next.Click += Next_Click;

			// These static helper events outlive this fragment, so OnDestroyView removes each of
			// these four handlers.
			TalvoraHelper.TalvoraConnected += OnTalvoraConnected;
			TalvoraHelper.TalvoraDatabaseOpened += OnTalvoraDatabaseOpened;
			TalvoraHelper.SongChanged += OnCurrentSongChanged;
			TalvoraHelper.TalvoraDisconnected += OnTalvoraDisconnected;

			talvora = TalvoraHelper.CurrentTalvora;
			// Draws the initial state from whatever player is current, which may be null.
			OnTalvoraChanged(talvora);

			return view;
		}

		private void Previous_Click(object sender, EventArgs e)
		{
			if (status == null || controller == null) return;

			// A paused player is resumed before moving, so the previous or restarted track plays.
			if (status.State == PlayState.Paused) controller.Play();

			// Elapsed at or below 4 jumps to the previous track; above it restarts the current
			// one, e.g. Elapsed 3 calls Previous and Elapsed 10 seeks to 0.
			if (status.Elapsed <= 4)
			{
				controller.Previous();
			}
			else
			{
				controller.SeekCurrent(0);
			}
		}

		private void Next_Click(object sender, EventArgs e)
		{
			if (status == null || controller == null) return;

			// A stopped player is started before skipping so the next track plays.
			if (status?.State == PlayState.Stopped) controller?.Play();

			controller?.Next();
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();

			TalvoraHelper.TalvoraConnected -= OnTalvoraConnected;
			TalvoraHelper.TalvoraDatabaseOpened -= OnTalvoraDatabaseOpened;
			TalvoraHelper.SongChanged -= OnCurrentSongChanged;
			TalvoraHelper.TalvoraDisconnected -= OnTalvoraDisconnected;

			// The status subscription made in OnTalvoraChanged is removed here as well.
			if (status != null)
				status.PropertyChanged -= Status_PropertyChanged;
		}

		#region Events

		void OnTalvoraChanged(ITalvora talvora)
		{
			status = talvora?.Status;
			controller = talvora?.Controller;

			// These run even with a null player so the bar falls back to the default cover, the
			// unavailable title, an empty progress bar and the play icon.
			RefreshPlay(status);
			RefreshSong(status?.CurrentSong);
			InitProgress(status);

			if (talvora == null || controller == null || status == null) return;

			// Subscribed only when a full player is available; OnTalvoraDisconnected and
			// OnDestroyView remove this handler.
			status.PropertyChanged += Status_PropertyChanged;
		}

		void OnCurrentSongChanged(object sender, SongChangedEventArgs e)
		{
			RefreshSong(e.Song);
		}

		void OnTalvoraConnected(object sender, EventArgs e)
		{
			talvora = sender as ITalvora;
			OnTalvoraChanged(talvora);
		}

		void OnTalvoraDatabaseOpened(object sender, bool opened)
		{
			// Only a successful open refreshes; a false value leaves the bar as it is.
			if (!opened) return;
			RefreshSong(talvora?.Status?.CurrentSong);
		}

		/// <summary>
		/// Unhooks the handler from the disconnecting player's own status, then resets fields and
		/// views through OnTalvoraChanged(null).
		/// </summary>
		void OnTalvoraDisconnected(object sender, EventArgs e)
		{
			((ITalvora)sender).Status.PropertyChanged -= Status_PropertyChanged;
			talvora = null;
			OnTalvoraChanged(null);
		}

		/// <summary>
		/// Only three property names are handled; every other change is ignored.
		/// </summary>
		void Status_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			var status = (ITalvoraStatus)sender;

			switch (e.PropertyName)
			{
				case nameof(ITalvoraStatus.PlaylistLength):
					// An empty playlist blanks the song display; other lengths change nothing
					// here.
					if (status.PlaylistLength == 0)
					{
						RefreshSong(null);
						return;
					}
					break;
				case nameof(ITalvoraStatus.State):
					RefreshPlay(status);
					break;
				case nameof(ITalvoraStatus.Elapsed):
					InitProgress(status);
					break;
				default:
					return;
			}
		}

		void PlayerContainer_Click(object sender, EventArgs e)
		{
			// Opening the full player needs a current song.
			if (talvora?.Status?.CurrentSong == null) return;

			var intent = new Intent(Context, typeof(PlayerActivity));
			StartActivity(intent);
		}

		void PlayButton_Click(object sender, EventArgs e)
		{
			if (status == null || status.CurrentSong == null || controller == null) return;

			// For this ServiceStatus value a Yes/No dialog is shown first; Yes toggles playback,
			// No does nothing.
			if (status.ServiceStatus == "CONCURERENT")
			{
				var builder = Util.DialogBuilder.Create(Context);
				builder.SetTitle("알림");
				builder.SetMessage("고객님의 ID로 지금 다른 기기에서 스트리밍 이용 중입니다.\n" +
								   "현재 기기에서 스트리밍 하시면 다른 기기의 스트리밍이 중단됩니다.\n" +
								   "현재 기기에서 스트리밍 하시겠습니까?");
				builder.SetPositiveButton("예", (_s, _e) => TogglePlay());
				builder.SetNegativeButton("아니요", (_s, _e) => { });

				builder.Show();
				return;
			}

			TogglePlay();
		}
		#endregion

		void TogglePlay()
		{
			if (status == null || status.CurrentSong == null || controller == null) return;

			// Undefined is treated like Playing and pauses; the icon is switched at once instead
			// of waiting for the State change.
			if (status.State == PlayState.Playing || status.State == PlayState.Undefined)
			{
				lockUI = false;
				controller.Pause();
				playButtonImage?.SetImageResource(Resource.Drawable.ic_play_circle_35dp);
			}
			else if (status.State == PlayState.Paused || status.State == PlayState.Stopped)
			{
				lockUI = false;
				controller.Play();
				playButtonImage?.SetImageResource(Resource.Drawable.ic_pause_circle_35dp);
			}
		}

		#region Methods

		void RefreshSong(IPlayableItem song)
		{
			if (lockUI || CheckIsEmpty()) return;

			MainActivity.MainHandler.Post(async () =>
			{
				// The fragment may have been detached by the time the posted work runs, so it
				// bails out unless still added.
				if (MainActivity.Instance == null || !IsAdded) return;

				if (song != null && talvora != null)
				{
					currentSongTitle.Text = song.Title;
					currentSongDetail.Text = song.ArtistName ?? GetString(Resource.String.unknown_artist);

					// Cover source is chosen by type: database track at size M, streaming track at
					// M, a FrontCover file path through Glide, else the default image.
					if (song is PlayingTrackFromDB)
					{
						CoverUtil.SetAlbumImage(currentCover, (PlayingTrackFromDB)song, ImageSize.M, false);
					}
					else if (song is IStreamingTrack)
					{
						await CoverUtil.FillCoverForStreaming(
							(IStreamingTrack)song, currentCover, null, ImageSize.M);
					}
					else if (song?.FrontCover is string filePath)
					{
						GlideUtility.CrossFade(
							GlideUtility.Placeholder(Glide.With(this).Load(filePath), true)).Into(currentCover);
					}
					else
					{
						CoverUtil.SetDefaultAlbumImage(currentCover);
					}
				}
				else
				{
					CoverUtil.SetDefaultAlbumImage(currentCover);
					currentSongTitle.SetText(Resource.String.songTitleUnavailable);
					currentSongDetail.Text = string.Empty;
				}
			});
		}

		void InitProgress(ITalvoraStatus status)
		{
			// Without a status the bar gets max 1 and progress 0, so it shows empty.
			currentSongProgress.Max = status != null ? status.Duration : 1;
			currentSongProgress.Progress = status != null ? status.Elapsed : 0;
		}

		void RefreshPlay(ITalvoraStatus status)
		{
			if (lockUI) return;

			MainActivity.MainHandler.Post(() =>
			{
				// Only Playing shows the pause icon; every other state and a null status show
				// play.
				if (status != null &&
					status.State == PlayState.Playing)
				{
					playButtonImage?.SetImageResource(Resource.Drawable.ic_pause_circle_35dp);
				}
				else
				{
					playButtonImage?.SetImageResource(Resource.Drawable.ic_play_circle_35dp);
				}
			});
		}

		/// <summary>
		/// True until OnCreateView has bound all four views, so earlier refreshes are dropped.
		/// </summary>
		bool CheckIsEmpty()
		{
			if (currentSongTitle == null || currentSongDetail == null ||
				currentSongProgress == null || currentCover == null)
			{
				return true;
			}
			return false;
		}

		#endregion

		/// <summary>
		/// Refreshes title, cover and play icon from the current player each time the fragment
		/// resumes.
		/// </summary>
		public override void OnResume()
		{
			RefreshSong(talvora?.Status?.CurrentSong);
			RefreshPlay(talvora?.Status);
			base.OnResume();
		}
	}
}

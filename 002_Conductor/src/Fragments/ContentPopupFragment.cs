/*
 * Shows a bottom sheet of actions for one content item, passed in as an untyped object: header
 * image and text, a rating or favorite toggle, go-to navigation, queue operations, radio stations,
 * saving to or removing from the library, and playlist adds. OnCreateView wires every button and
 * reads the current Talvora instance and its controller. OnViewCreated then runs the Initialize
 * methods, each switching on the runtime type of Item to decide what to show and to fill shared
 * fields. Click handlers later read those fields (go-to targets, song paths, radio tasks,
 * favoritable) and Item again, run the work behind a progress dialog, and dismiss the sheet.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Conductor.Activities;
using Conductor.Util;
using Talvora.Core;
using Talvora.Core.Contents;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Data.DB;
using Talvora.Core.Data.Services;
using Talvora.Core.Player;
using Talvora.Core.Setting;
using Talvora.Core.Utility;
using AndroidX.Fragment.App;
using Bumptech.Glide;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Text;
using Google.Android.Material.BottomSheet;
using Android.Util;

namespace Conductor.Fragments
{
	public class ContentPopupFragment : BottomSheetDialogFragment
	{
		private const string TAG = nameof(ContentPopupFragment);

		/// <summary>
		/// Go-to targets typed as object so they can hold either library objects or the unawaited
		/// results of the streaming service's GetArtistWithIDAsync and GetAlbumWithIDAsync calls.
		/// </summary>
		private object artist;
		private object album;
		private IGenreFromDB genre;
		private IComposerFromDB composer;
		private IConductorFromDB conductor;
		/// <summary>
		/// Folder go-to target, left null unless the item's path belongs to local content; a null
		/// value leaves the folder button without a handler.
		/// </summary>
		private string path;

		/// <summary>
		/// Set only by InitializeFavorites when the item reports it can be favorited;
		/// OnFavoriteButtonClicked does nothing while this is null.
		/// </summary>
		private IStreamingFavoritable favoritable;

		/// <summary>
		/// Paths the two playlist buttons add, filled by InitializePaths; it stays null if
		/// OnViewCreated returned early for a null Item, which is why both playlist handlers check
		/// it.
		/// </summary>
		private List<string> songPaths;
		/// <summary>
		/// Radio loads started in InitializeRadioButtons as soon as the sheet opens; a null task
		/// means that radio button is hidden, and the click lambdas read these fields at click
		/// time.
		/// </summary>
		private Task<IStreamingObjectCollection<IStreamingTrack>> taskForTrackRadio, taskForArtistRadio;

		// Common
		private ImageView imageView;
		private TextView textViewTitle, textViewDetail;

		// Favorites
		private RatingBar ratingBar;
		private ImageView favoriteButton;

		// Buttons
		private View playNow, playRandom, addToNext, addToEnd, replaceQueue, addToPlaylist, createPlaylist;

		// Data
		private ITalvora? talvora;
		/// <summary>
		/// Both are read in OnCreateView; handlers that need the controller dismiss the sheet when
		/// it is null.
		/// </summary>
		private IPlayerController? controller;

		public static ContentPopupFragment NewInstance => new ContentPopupFragment();

		/// <summary>
		/// Item is assigned before the transaction, so it is in place by the time OnViewCreated
		/// runs; it is held only on this instance.
		/// </summary>
		public static void Show(object /* IPlayableContent */ item, FragmentManager fragmentManager, string tag)
		{
			var fragment = new ContentPopupFragment
			{
				Item = item,
			};

			fragment.Show(fragmentManager.BeginTransaction(), tag);
		}

		public object /* IPlayableContent */ Item { get; set; }

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_content_popup, container, false);

			// Common
			this.imageView = view.FindViewById<ImageView>(Resource.Id.imageView);

			// A TextView runs marquee scrolling only while selected, so title and detail are
			// marked selected to let long text scroll.
			this.textViewTitle = view.FindViewById<TextView>(Resource.Id.textViewTitle);
			this.textViewTitle.Selected = true;

			this.textViewDetail = view.FindViewById<TextView>(Resource.Id.textViewDetail);
			this.textViewDetail.Selected = true;

			// Favorites
			this.ratingBar = view.FindViewById<RatingBar>(Resource.Id.ratingBar);
			// Setting Rating from code also raises this event; OnRatingBarChange filters those
			// calls out with FromUser.
			this.ratingBar.RatingBarChange += OnRatingBarChange;

			this.favoriteButton = view.FindViewById<ImageView>(Resource.Id.buttonFavorite);
			this.favoriteButton.Click += OnFavoriteButtonClicked;

			// Play buttons
			this.playNow = view.FindViewById<View>(Resource.Id.buttonPlayNow);
			this.playNow.Click += PlayNow_Click;

			this.playRandom = view.FindViewById<View>(Resource.Id.buttonPlayRandom);
			this.playRandom.Click += PlayRandom_Click;

			this.addToNext = view.FindViewById<View>(Resource.Id.buttonAddNextQueue);
			this.addToNext.Click += AddToNext_Click;

			this.addToEnd = view.FindViewById<View>(Resource.Id.buttonAddEndPlayback);
			this.addToEnd.Click += AddToEnd_Click;

			this.replaceQueue = view.FindViewById<View>(Resource.Id.buttonReplaceQueue);
			this.replaceQueue.Click += ReplaceQueue_Click;

			// Playlist buttons
			this.addToPlaylist = view.FindViewById<View>(Resource.Id.buttonAddToPlaylist);
			this.addToPlaylist.Click += AddToPlaylist_Click;

			this.createPlaylist = view.FindViewById<View>(Resource.Id.buttonCreatePlaylist);
			this.createPlaylist.Click += CreatePlaylist_Click;

			// Data
			this.talvora = TalvoraHelper.CurrentTalvora;
			// Read here, before OnViewCreated, because InitializeInformation, InitializeGoTo,
			// InitializePaths and the count helpers all use talvora.
			this.controller = this.talvora?.Controller;

			return view;
		}

		/// <summary>
		/// Offers a default name, lets the user edit it with a live duplicate check, then creates
		/// the playlist by adding songPaths under that name.
		/// </summary>
		private async void CreatePlaylist_Click(object sender, EventArgs e)
		{
			if (this.controller == null)
			{
				Dismiss();
				return;
			}

			await this.controller.LoadPlaylistNamesAsync();

			var playlists = this.controller.PlaylistNames;

			// The default is the first free "Playlist N" counting up from 1: with "Playlist 1" and
			// "Playlist 2" taken the loop stops at 3, and with only "Playlist 2" taken it yields
			// "Playlist 1".
			var defaultName = "Playlist ";
			var index = 1;

			while (playlists.Contains(defaultName + index))
			{
				index++;
			}

			var builder = DialogBuilder.Create(this.Context);
			var (editorLayout, editor, editTextContainer) = DialogBuilder.CreateEditor(
				this.Context,
				15,
				GetString(Resource.String.common_playlist_name),
				InputTypes.ClassText);
			editor.Text = defaultName + index;
			// The handler is attached after the default text is set, so it reacts only to user
			// edits; ErrorEnabled also serves as the duplicate flag read after the dialog closes.
			editor.TextChanged += (_s, _e) =>
			{
				var text = editor.Text ?? string.Empty;
				if (!playlists.Contains(text))
				{
					editTextContainer.ErrorEnabled = false;
				}
				else
				{
					editTextContainer.ErrorEnabled = true;
					editTextContainer.Error = this.Context.GetString(Resource.String.common_playlist_duplicated_format, text);
				}
			};

			// The dialog is non-cancelable and both buttons complete this source, so the await
			// below resumes only on a button press.
			var dialogSource = new TaskCompletionSource<bool>();

			builder.SetTitle(Resource.String.common_create_playlist)
				.SetView(editorLayout)
				.SetCancelable(false)
				.SetPositiveButton(Resource.String.common_create, (_s, _e) => dialogSource.TrySetResult(true))
				.SetNegativeButton(Resource.String.common_cancel, (_s, _e) => dialogSource.TrySetResult(false))
				.Show();

			var shouldCreatePlaylist = await dialogSource.Task;

			if (!shouldCreatePlaylist)
			{
				DismissAllowingStateLoss();
				return;
			}

			// A name that still shows the duplicate error is not created; the sheet simply closes.
			if (!editTextContainer.ErrorEnabled && this.songPaths != null)
			{
				var name = editor.Text;
				await ActivityHelper.RunOnBackgroundWithDialog(this.Context, this.controller.AddToPlaylistAsync(name, this.songPaths));
			}

			DismissAllowingStateLoss();
		}

		/// <summary>
		/// Lists the existing playlist names and adds songPaths to the one the user taps.
		/// </summary>
		private async void AddToPlaylist_Click(object sender, EventArgs e)
		{
			if (this.controller == null)
			{
				Dismiss();
				return;
			}

			await this.controller.LoadPlaylistNamesAsync();

			var playlists = this.controller.PlaylistNames.ToArray();

			var source = new TaskCompletionSource<int>();

			var builder = DialogBuilder.Create(this.Context);
			builder.SetTitle(Resource.String.common_playlist)
				.SetItems(playlists, (_s, _e) => source.TrySetResult(_e.Which))
				.Show();
			var which = await source.Task;

			// Which is the tapped index into the same array given to SetItems, so it maps straight
			// back to a name.
			if (which < playlists.Length && this.songPaths != null)
			{
				var name = playlists[which];
				await this.controller.AddToPlaylistAsync(name, this.songPaths);
			}

			DismissAllowingStateLoss();
		}

		private async void ReplaceQueue_Click(object sender, EventArgs e)
		{
			if (this.controller == null)
			{
				Dismiss();
				return;
			}

			// A streaming track that cannot be played in this context closes the sheet without
			// queuing anything.
			if (this.Item is IStreamingTrack s && !s.CanBePlayed(this.Context))
			{
				Dismiss();
				return;
			}

			// AddToQueueAsync returns a message only for streaming albums and playlists; for every
			// other item it returns null and no result dialog appears.
			var message = await ActivityHelper.RunOnBackgroundWithDialog(this.Context, this.AddToQueueAsync(OptionForAddPosition.ReplaceQueue));
			if (!string.IsNullOrEmpty(message))
			{
				await DialogBuilder.ShowOkayDialog(this.Context, Resource.String.common_message_result, message);
			}

			DismissAllowingStateLoss();
		}

		private async void AddToEnd_Click(object sender, EventArgs e)
		{
			// No controller check here: AddToQueueAsync returns null without a controller, so the
			// sheet just dismisses afterwards.
			if (this.Item is IStreamingTrack s && !s.CanBePlayed(this.Context))
			{
				Dismiss();
				return;
			}

			var message = await ActivityHelper.RunOnBackgroundWithDialog(this.Context, this.AddToQueueAsync(OptionForAddPosition.End));
			if (!string.IsNullOrEmpty(message))
			{
				await DialogBuilder.ShowOkayDialog(this.Context, Resource.String.common_message_result, message);
			}

			DismissAllowingStateLoss();
		}

		private async void AddToNext_Click(object sender, EventArgs e)
		{
			if (this.Item is IStreamingTrack s && !s.CanBePlayed(this.Context))
			{
				Dismiss();
				return;
			}

			var message = await ActivityHelper.RunOnBackgroundWithDialog(this.Context, this.AddToQueueAsync(OptionForAddPosition.Next));
			if (!string.IsNullOrEmpty(message))
			{
				await DialogBuilder.ShowOkayDialog(this.Context, Resource.String.common_message_result, message);
			}

			DismissAllowingStateLoss();
		}

		private async void PlayRandom_Click(object sender, EventArgs e)
		{
			if (this.controller == null)
			{
				Dismiss();
				return;
			}

			Task task;

			// Song managers shuffle themselves through PlayRandomAsync, and every other item goes
			// through AddToQueueAsync with ShuffleAndReplace.
			if (this.Item is ISongManager songManager)
			{
				task = songManager.PlayRandomAsync();
			}
			else
			{
				if (this.Item is IStreamingTrack s && !s.CanBePlayed(this.Context))
				{
					Dismiss();
					return;
				}

				task = this.AddToQueueAsync(OptionForAddPosition.ShuffleAndReplace);
			}

			await ActivityHelper.RunOnBackgroundWithDialog(this.Context, task);

			string? message = null;
			// Only the AddToQueueAsync path yields a Task<string>; the task has already finished
			// by here, so this await only reads its message.
			if (task is Task<string> messageTask)
			{
				message = await messageTask;
			}

			if (!string.IsNullOrEmpty(message))
			{
				await DialogBuilder.ShowOkayDialog(this.Context, Resource.String.common_message_result, message);
			}

			DismissAllowingStateLoss();
		}

		private async void PlayNow_Click(object sender, EventArgs e)
		{
			if (this.Item is IStreamingTrack s && !s.CanBePlayed(this.Context))
			{
				Dismiss();
				return;
			}

			var message = await ActivityHelper.RunOnBackgroundWithDialog(this.Context, this.AddToQueueAsync(OptionForAddPosition.PlayNow));
			if (!string.IsNullOrEmpty(message))
			{
				await DialogBuilder.ShowOkayDialog(this.Context, Resource.String.common_message_result, message);
			}

			DismissAllowingStateLoss();
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			// With a null Item nothing is filled in and the sheet keeps its layout defaults.
			var item = this.Item;
			if (item == null)
			{
				return;
			}

			// Order matters: InitializeGoTo sets the go-to fields before it shows their buttons,
			// and InitializePaths runs after InitializePlaylistButtons so that its visibility,
			// based on whether any path was found, is the one that stays.
			this.InitializeInformation(item);
			this.InitializeFavorites(item);
			this.InitializeGoTo(view, item);
			this.InitializePlayButtons(view, item);
			this.InitializeRadioButtons(view, item);
			this.InitializeMyLibraryButton(view, item);
			this.InitializePlaylistButtons(item);
			this.InitializePaths(item);
		}

		/// <summary>
		/// Picks the header image and two text lines by the item's runtime type, and the first
		/// matching branch wins, so IPlayableItem is tested before the other types. A cover may be
		/// raw bytes or a string for Glide to load; a playable item with neither falls back to the
		/// image AlbumManager finds for its file path.
		/// </summary>
		private void InitializeInformation(object? item)
		{
			if (item is IPlayableItem p)
			{
				if (p.FrontCover is byte[] imageStream)
				{
					Glide.With(this)
						.Load(imageStream)
						.Placeholder(true)
						.CrossFade()
						.Into(this.imageView);
				}
				else if (p.FrontCover is string s)
				{
					Glide.With(this)
						.Load(s)
						.Placeholder(true)
						.CrossFade()
						.Into(this.imageView);
				}
				else if (this.talvora?.AlbumManager?.GetImageByFilePath(p.ItemPath) is byte[] image)
				{
					Glide.With(this)
						.Load(image)
						.Placeholder(true)
						.CrossFade()
						.Into(this.imageView);
				}

				this.textViewTitle.Text = p.Title;
				// Plain files show the enhanced-quality label; other playables show "artist -
				// album", with the unknown-artist string when ArtistName is null.
				this.textViewDetail.Text = p is PlayableFile ? this.GetString(Resource.String.enhanced_quality) : $"{(p.ArtistName ?? this.GetString(Resource.String.common_unknown_artist))} - {p.AlbumTitle}";
			}
			else if (item is IArtistFromDB artist)
			{
				if (artist.ArtistImage is byte[] imageStream)
				{
					Glide.With(this)
						.Load(imageStream)
						.Placeholder(true)
						.CrossFade()
						.Into(this.imageView);
				}
				else if (artist.ArtistImage is string s)
				{
					Glide.With(this)
						.Load(s)
						.Placeholder(true)
						.CrossFade()
						.Into(this.imageView);
				}

				this.textViewTitle.Text = artist.ArtistName;
				this.textViewDetail.Text = this.GetAlbumAndSongCount(artist);
			}
			else if (item is IStreamingArtist streamingArtist)
			{
				var url = streamingArtist.ImageUrl;
				Glide.With(this)
					.Load(url)
					.Placeholder(true)
					.CrossFade()
					.Into(this.imageView);

				this.textViewTitle.Text = streamingArtist.ArtistName;
				this.textViewDetail.Text = streamingArtist.ServiceType.GetName();
			}
			else if (item is IAlbum album)
			{
				var cover = album.FrontCover;
				if (cover is byte[] imageStream)
				{
					Glide.With(this)
						.Load(imageStream)
						.Placeholder(true)
						.CrossFade()
						.Into(this.imageView);
				}
				else if (cover is string s)
				{
					Glide.With(this)
						.Load(s)
						.Placeholder(true)
						.CrossFade()
						.Into(this.imageView);
				}

				this.textViewTitle.Text = album.AlbumTitle;
				this.textViewDetail.Text = album.AlbumArtistName;
			}
			else if (item is IGenreFromDB genre)
			{
				if (genre.GenreImage is byte[] imageStream)
				{
					Glide.With(this)
						.Load(imageStream)
						.Placeholder(true)
						.CrossFade()
						.Into(this.imageView);
				}

				this.textViewTitle.Text = genre.Name;
				this.textViewDetail.Text = this.GetAlbumAndSongCount(genre);
			}
			else if (item is string path)
			{
				if (this.talvora?.AlbumManager?.GetImageByFilePath(path) is byte[] image)
				{
					Glide.With(this)
						.Load(image)
						.Placeholder(true)
						.CrossFade()
						.Into(this.imageView);
				}

				// Raw string items are file paths and are shown in quotes.
				this.textViewTitle.Text = $"\"{path}\"";
				this.textViewDetail.Text = this.GetString(Resource.String.enhanced_quality);
			}
			else if (item is IStreamingPlaylist playlist)
			{
				var url = playlist.ImageUrl;
				Glide.With(this)
					.Load(url)
					.Placeholder(true)
					.CrossFade()
					.Into(this.imageView);

				this.textViewTitle.Text = playlist.Name;
				// Mixes show their description; other playlists show a formatted song count.
				this.textViewDetail.Text = !playlist.IsMix ? string.Format(this.GetString(Resource.String.common_song_format), playlist.SongCount) : playlist.Description;
			}
			else if (item is ISongManager songManager)
			{

				Glide.With(this)
					.Load(ResourceHelper.GetServiceIcon(ContentType.Local))
					.Into(this.imageView);

				this.textViewTitle.Text = string.Format(this.GetString(Resource.String.common_song_format), songManager.Count);
				// 2000 matches the cap InitializePaths passes to GetFilePaths for the same item
				// type.
				this.textViewDetail.Text = this.GetString(Resource.String.message_shuffle_max, 2000);
			}
			else if (item is PlayableFolder playableFolder)
			{
				Glide.With(this)
					.Load(Resource.Drawable.ico_folder_listview)
					.Into(this.imageView);

				this.textViewTitle.Text = $"\"{playableFolder.Path}\"";
				this.textViewDetail.Text = $"{playableFolder.PlayableFilePaths.Count} {this.GetString(Resource.String.common_file_format)}";
			}
			else if (item is IStreamingObjectCollection<IStreamingTrack> songs)
			{
				var serviceType = songs.ServiceType;

				Glide.With(this)
					.Load(ResourceHelper.GetServiceIcon(serviceType))
					.Into(this.imageView);

				this.textViewTitle.Text = songs is ITracksForArtist trackForArtist ?
					this.GetString(Resource.String.common_song_for_artist_format, trackForArtist.ArtistName) :
					$"{serviceType.GetName()} {this.GetString(Resource.String.common_radio)} - {songs.Title}";
				this.textViewDetail.Text = string.Format(this.GetString(Resource.String.common_song_format), songs.CountForLoadedItems);
			}
		}

		/// <summary>
		/// Library items that carry a rating get the rating bar; streaming items that report
		/// IsFavoritable get the favorite button instead, with an icon chosen by service and
		/// current state; any other item hides both.
		/// </summary>
		private void InitializeFavorites(object item)
		{
			if (item is IRatableDBItem ratableItem)
			{
				this.favoriteButton.Visibility = ViewStates.Gone;
				// Set before the bar is shown; the change event this raises has FromUser false, so
				// the value is not written back.
				this.ratingBar.Rating = ratableItem.Rating;
				this.ratingBar.Visibility = ViewStates.Visible;
			}
			else
			{
				if (item is IStreamingFavoritable favoritable && favoritable.IsFavoritable())
				{
					this.ratingBar.Visibility = ViewStates.Gone;
					this.favoritable = favoritable;
					Glide.With(this)
						.Load(ResourceHelper.GetStreamingFavoriteIcon(favoritable.ServiceType, favoritable.IsFavorite))
						.Into(this.favoriteButton);
					this.favoriteButton.Visibility = ViewStates.Visible;
				}
				else
				{
					this.ratingBar.Visibility = ViewStates.Gone;
					this.favoriteButton.Visibility = ViewStates.Gone;
				}
			}
		}

		/// <summary>
		/// Fills the go-to fields for each supported item type; any other type leaves all of them
		/// null, which hides the go-to section.
		/// </summary>
		private void InitializeGoTo(View view, object item)
		{
			if (item is ISongFromDB song)
			{
				this.artist = song.GetArtist();
				this.album = song.GetAlbum();
				this.genre = song.GetGenre();
				this.composer = song.GetComposer();
				this.conductor = song.GetConductor();
				this.path = song.ItemPath;
				// Paths that belong to a streaming service keep no folder target; only local paths
				// get the folder button.
				if (this.path.ServiceForPrefix() != ContentType.Local)
				{
					this.path = null;
				}
			}
			else if (item is PlayingTrackFromDB playingTrack)
			{
				// Without an instance no lookups are possible, and returning here also skips
				// SetGoToButtons, so the go-to buttons keep their layout defaults.
				if (this.talvora == null)
				{
					return;
				}

				// The playing track is resolved back to library objects through each manager by
				// its database ID.
				var dbID = playingTrack.dbID;
				this.artist = this.talvora.ArtistManager.GetArtistBySongID(dbID);
				this.album = this.talvora.AlbumManager.GetAlbumBySongID(dbID);
				this.genre = this.talvora.GenreManager.GetGenreBySongID(dbID);
				this.composer = this.talvora.ComposerManager.GetComposerBySongID(dbID);
				this.conductor = this.talvora.ConductorManager.GetConductorBySongID(dbID);
				this.path = playingTrack.ItemPath;
			}
			else if (item is IAlbumFromDB album)
			{
				this.artist = album.GetArtist();
			}
			else if (item is IStreamingTrack track && track.ServiceType != ContentType.RadioStation)
			{
				var service = ServiceManager.it[track.ServiceType];
				this.artist = service.GetArtistWithIDAsync(track.StreamingArtistID);
				this.album = service.GetAlbumWithIDAsync(track.StreamingAlbumID);
			}
			else if (item is IStreamingAlbum streamingAlbum)
			{
				var service = ServiceManager.it[streamingAlbum.ServiceType];
				// An album whose artist name is "Various Artists" gets no artist target.
				this.artist = streamingAlbum.AlbumArtistName != "Various Artists" ? service.GetArtistWithIDAsync(streamingAlbum.StreamingArtistID) : null;
			}
			else if (item is PlayableFile playableFile)
			{
				if (playableFile.ServiceType == ContentType.Local)
				{
					this.path = playableFile.ItemPath;
				}
			}

			this.SetGoToButtons(view);
		}

		/// <summary>
		/// Only non-null targets get a click handler and are made visible, while null ones are left
		/// untouched here; the whole go-to section is hidden when none qualifies.
		/// </summary>
		private void SetGoToButtons(View view)
		{
			var dict = new Dictionary<int, object>
			{
				{ Resource.Id.buttonGoToArtist, artist },
				{ Resource.Id.buttonGoToAlbum, album },
				{ Resource.Id.buttonGoToGenre, genre },
				{ Resource.Id.buttonGoToComposer, composer },
				{ Resource.Id.buttonGoToConductor, conductor },
				{ Resource.Id.buttonGoToFolder, path },
			};

			var anyVisible = false;

			foreach (var pair in dict)
			{
				var button = view.FindViewById<View>(pair.Key);
				if (pair.Value != null)
				{
					button.Click += OnGoToClicked;
					button.Visibility = ViewStates.Visible;
					anyVisible = true;
				}
			}

			view.FindViewById(Resource.Id.layoutGoTo).Visibility = anyVisible ? ViewStates.Visible : ViewStates.Gone;
		}

		/// <summary>
		/// The queue buttons and their divider are hidden for the playing track and for streaming
		/// artists, and shown for every other item.
		/// </summary>
		private void InitializePlayButtons(View view, object item)
		{
			var visibility = item is IPlayingTrack || (item is IStreamingArtist) ? ViewStates.Gone : ViewStates.Visible;

			var hr = view.FindViewById(Resource.Id.hr);
			foreach (var button in new View[]
			{
				hr,
				playNow,
				playRandom,
				addToNext,
				addToEnd,
				replaceQueue,
			})
			{
				button.Visibility = visibility;
			}
		}

		/// <summary>
		/// Radio is offered for TIDAL tracks (both track and artist radio), for artists with a
		/// radio station, and for albums with one unless the album artist is "Various Artists". The
		/// loads start right away, so a task may already be finished by the time its button is
		/// tapped.
		/// </summary>
		private void InitializeRadioButtons(View view, object item)
		{
			var layout = view.FindViewById<View>(Resource.Id.layoutForRadioStation);
			var buttonForTrackRadio = view.FindViewById<View>(Resource.Id.layoutForTrackRadioStation);
			var buttonForArtistRadio = view.FindViewById<View>(Resource.Id.layoutForArtistRadioStation);

			string? artistName = null;

			if (item is IStreamingTrack streamingTrack && streamingTrack.ServiceType == ContentType.TIDAL)
			{
				this.taskForTrackRadio = streamingTrack.LoadRadioStationAsync();
				this.taskForArtistRadio = streamingTrack.LoadRadioStationForArtistAsync();
			}
			else if (item is IStreamingArtistWithRadioStation artist)
			{
				artistName = artist.ArtistName;
				this.taskForArtistRadio = artist.LoadRadioStationAsync();
			}
			else if (item is IStreamingAlbumWithRadioStation album)
			{
				this.taskForArtistRadio = album.AlbumArtistName != "Various Artists" ? album.LoadRadioStationForArtistAsync() : null;
			}

			var showTrack = this.taskForTrackRadio != null;
			var showArtist = this.taskForArtistRadio != null;

			{
				layout.Visibility = (showTrack || showArtist) ? ViewStates.Visible : ViewStates.Gone;
				buttonForTrackRadio.Visibility = showTrack ? ViewStates.Visible : ViewStates.Gone;
				buttonForArtistRadio.Visibility = showArtist ? ViewStates.Visible : ViewStates.Gone;
			}

			if (showTrack)
			{
				buttonForTrackRadio.Click += (s, e) => this.OnRadioButtonClicked(taskForTrackRadio, GetString(Resource.String.common_radio_loading));
			}

			if (showArtist)
			{
				// artistName is set only in the artist branch; for tracks and albums the loading
				// message gets a null name.
				buttonForArtistRadio.Click += (s, e) => this.OnRadioButtonClicked(taskForArtistRadio, GetString(Resource.String.common_radio_artist_loading, artistName));
			}
		}

		/// <summary>
		/// The status decides both visibility and action: NotAvailable hides the row and its
		/// divider, CanAdd and CanRemove set the label and attach the matching handler, and any
		/// other status shows the row with no handler.
		/// </summary>
		private void InitializeMyLibraryButton(View view, object? item)
		{
			var hr = view.FindViewById<View>(Resource.Id.hrForMyLibraryButton);
			var layout = view.FindViewById<View>(Resource.Id.layoutForMyLibraryButton);

			var status = AddToMyLibraryUtility.GetMyLibraryStatus(this.talvora, item);

			var visibility = status != MyLibraryStatus.NotAvailable ? ViewStates.Visible : ViewStates.Gone;
			hr.Visibility = visibility;
			layout.Visibility = visibility;
			if (visibility == ViewStates.Gone)
			{
				return;
			}

			var textView = layout.FindViewById<TextView>(Resource.Id.button_text_view);
			if (status == MyLibraryStatus.CanAdd)
			{
				textView.SetText(Resource.String.common_save_in_my_library);
				layout.Click += OnAddToMyLibraryClicked;
			}
			else if (status == MyLibraryStatus.CanRemove)
			{
				textView.SetText(Resource.String.common_remove_from_my_library);
				layout.Click += OnRemoveFromMyLibraryClicked;
			}
		}

		private void InitializePlaylistButtons(object item)
		{
			var visibility = item is IStreamingArtist ? ViewStates.Gone : ViewStates.Visible;

			this.addToPlaylist.Visibility = visibility;
			this.createPlaylist.Visibility = visibility;
		}

		/// <summary>
		/// Collects the paths the two playlist buttons use. Both buttons stay disabled while this
		/// runs, because streaming albums and playlists load their songs asynchronously; if that
		/// load throws, the method returns with the buttons still disabled.
		/// </summary>
		private async void InitializePaths(object item)
		{
			this.addToPlaylist.Enabled = false;
			this.createPlaylist.Enabled = false;

			this.songPaths = new List<string>();

			// Song
			if (item is ISongFromDB song)
			{
				this.songPaths.Add(song.ItemPath);
			}
			// Artist
			else if (item is IArtistFromDB artist)
			{
				var songs = ControllerUtil.GetAllSongsOf(this.talvora.ArtistManager, artist);
				this.AddPath(this.songPaths, songs);
			}
			// Album
			else if (item is IAlbumFromDB album)
			{
				var songs = ControllerUtil.GetSongs(album);
				this.AddPath(this.songPaths, songs);
			}
			// Genre
			else if (item is IGenreFromDB genre)
			{
				var songs = ControllerUtil.GetAllSongsOf(this.talvora.GenreManager, genre);
				this.AddPath(this.songPaths, songs);
			}
			// Composer
			else if (item is IComposerFromDB composer)
			{
				var songs = ControllerUtil.GetAllSongsOf(this.talvora.ComposerManager, composer);
				this.AddPath(this.songPaths, songs);
			}
			// Conductor
			else if (item is IConductorFromDB conductor)
			{
				var songs = ControllerUtil.GetAllSongsOf(this.talvora.ConductorManager, conductor);
				this.AddPath(this.songPaths, songs);
			}
			// Enhanced Quality
			else if (item is string path)
			{
				this.songPaths.Add(path);
			}
			// Streaming Track
			else if (item is IStreamingTrack streamingItem)
			{
				this.songPaths.Add(streamingItem.ItemPath);
			}
			// Streaming Album
			else if (item is IStreamingAlbum streamingAlbum)
			{
				IStreamingObjectCollection<IStreamingTrack> songs;
				try
				{
					songs = await streamingAlbum.LoadSongsAsync();
				}
				catch (Exception)
				{
					return;
				}
				// Only tracks that allow streaming are kept: with 10 loaded and 2 disallowed, 8
				// paths are collected.
				this.AddPath(this.songPaths, songs.Where(x => x.AllowStreaming));
			}
			// Streaming Playlist
			else if (item is IStreamingPlaylist streamingPlaylist)
			{
				IStreamingObjectCollection<IStreamingTrack> songs;
				try
				{
					songs = await streamingPlaylist.LoadSongsAsync();
				}
				catch (Exception)
				{
					return;
				}
				this.AddPath(this.songPaths, songs.Where(x => x.AllowStreaming));
			}
			// Playing Track
			else if (item is PlayingTrackFromDB playingTrack)
			{
				this.songPaths.Add(playingTrack.ItemPath);
			}
			// Shuffle
			else if (item is ISongManager songManager)
			{
				// At most 2000 paths, the same cap named in the header message.
				this.songPaths.AddRange(songManager.GetFilePaths(2000));
			}
			// Playing Songs
			else if (item is IReadOnlyList<IPlayableItem> playables)
			{
				this.songPaths.AddRange(playables.Select(track => track.ItemPath));
			}
			// Playable Folder
			else if (item is PlayableFolder playableFolder)
			{
				var playableFilePaths = playableFolder.PlayableFilePaths;
				if (playableFilePaths != null)
				{
					this.songPaths.AddRange(playableFilePaths);
				}
			}

			// Any path found shows both playlist buttons and none hides them, which also covers
			// streaming artists and types no branch matched.
			var visibility = this.songPaths.Any() ? ViewStates.Visible : ViewStates.Gone;

			this.addToPlaylist.Visibility = visibility;
			this.createPlaylist.Visibility = visibility;

			this.addToPlaylist.Enabled = true;
			this.createPlaylist.Enabled = true;
		}

		private void AddPath(List<string> songPaths, IEnumerable<IPlayableItem> songs)
		{
			songPaths.AddRange(songs.Select(song => song.ItemPath));
		}

		/// <summary>
		/// Maps a go-to button ID to its target using the same table as SetGoToButtons; only IDs
		/// from that table reach here, because only those buttons get OnGoToClicked.
		/// </summary>
		private object? GetData(int id)
		{
			var dict = new Dictionary<int, object?>
			{
				{ Resource.Id.buttonGoToArtist, artist },
				{ Resource.Id.buttonGoToAlbum, album },
				{ Resource.Id.buttonGoToGenre, genre },
				{ Resource.Id.buttonGoToComposer, composer },
				{ Resource.Id.buttonGoToConductor, conductor },
				{ Resource.Id.buttonGoToFolder, path },
			};

			return dict[id];
		}

		private void OnGoToClicked(object sender, EventArgs e)
		{
			var button = (View)sender;
			var id = button.Id;

			var data = this.GetData(id);
			if (data != null)
			{
				// Navigation goes through the browser fragment's shared instance with whatever
				// object the field holds.
				BrowserFragment.Instance.GoTo(data);
			}

			Dismiss();
		}

		private void OnRatingBarChange(object sender, RatingBar.RatingBarChangeEventArgs e)
		{
			// FromUser is false when code sets Rating, so only changes made by the user are
			// stored.
			if (e.FromUser)
			{
				if (this.Item is ISongFromDB song)
				{
					Log.Info(TAG, $"rating: {e.Rating}");
					// Only library songs store the rating here, although the bar is shown for any
					// ratable item. The byte cast truncates the float: 3.5 becomes 3.
					song.Rating = (byte)e.Rating;
				}
			}
		}

		private void OnFavoriteButtonClicked(object sender, EventArgs e)
		{
			var imageView = (ImageView)sender;

			var favoritable = this.favoritable;
			if (favoritable == null)
			{
				return;
			}

			// Flips the state on the object, then redraws the icon from the new value rather than
			// reading IsFavorite again.
			var isFavorite = !favoritable.IsFavorite;
			favoritable.SetFavorite(isFavorite);

			Glide.With(this)
				.Load(ResourceHelper.GetStreamingFavoriteIcon(favoritable.ServiceType, isFavorite))
				.Into(imageView);
		}

		/// <summary>
		/// Waits for the preloaded radio tracks behind a loading dialog, then asks what to do with
		/// them. Index 0 adds them next, 1 adds them at the end, and 2 clears the queue first;
		/// cancel gives -1 and closes the sheet. For 2 and any other index the option stays null
		/// when adding.
		/// </summary>
		private async void OnRadioButtonClicked(Task<IStreamingObjectCollection<IStreamingTrack>> taskForRadio, string message)
		{
			if (taskForRadio == null || this.controller == null)
			{
				Dismiss();
				return;
			}

			var station = await ActivityHelper.RunOnBackgroundWithDialog(this.Context, taskForRadio, message);

			var source = new TaskCompletionSource<int>();

			DialogBuilder.Create(this.Context)
				.SetTitle(Resource.String.common_title_information)
				.SetItems(Resource.Array.radio_station_actions, (_s, _e) => source.TrySetResult(_e.Which))
				.SetNegativeButton(Resource.String.common_cancel, (_s, _e) => source.TrySetResult(-1))
				.Show();

			var which = await source.Task;
			if (which == -1)
			{
				DismissAllowingStateLoss();
				return;
			}

			var context = this.Context;

			OptionForAddPosition? option = null;

			if (which == 0)
			{
				option = OptionForAddPosition.Next;
			}
			else if (which == 1)
			{
				option = OptionForAddPosition.End;
			}
			else if (which == 2)
			{
				await ActivityHelper.RunOnBackgroundWithDialog(context, controller.ClearAsync());
			}

			// The tracks are added through the controller viewed as IPlaylist.
			await ActivityHelper.RunOnBackgroundWithDialog(context, ((IPlaylist)controller).AddRangeAsync(station, option));

			DismissAllowingStateLoss();
		}

		/// <summary>
		/// Saves a streaming object to the library. The first time, the user chooses between
		/// syncing related songs and adding items one by one; both the choice and the visited flag
		/// are stored, so the question is asked only once.
		/// </summary>
		private async void OnAddToMyLibraryClicked(object sender, EventArgs e)
		{
			if (this.talvora?.ConnectionInfo == null)
			{
				this.Dismiss();
				return;
			}

			if (this.Activity == null && !this.IsAdded)
			{
				this.Dismiss();
				return;
			}

			// Items that are not streaming objects stop here without dismissing the sheet.
			if (!(this.Item is IStreamingServiceObject content))
			{
				return;
			}

			var settings = UserSetting.Setting.App;
			if (!settings.Get(FieldsForAppConfig.hasVisitedAutomaticSyncDialog, false))
			{
				var name = content.ServiceType.GetName();

				var dialogSource = new TaskCompletionSource<bool>();
				DialogBuilder.Create(this.Context)
					.SetTitle(Resource.String.common_title_information)
					.SetMessage(GetString(Resource.String.dialog_message_save_with_local_library, name))
					.SetPositiveButton(Resource.String.common_sync, (_s, _e) => dialogSource.TrySetResult(true))
					.SetNegativeButton(Resource.String.common_individually, (_s, _e) => dialogSource.TrySetResult(false))
					.SetCancelable(false)
					.Show();

				var shouldSync = await dialogSource.Task;
				settings.Set(FieldsForAppConfig.hasVisitedAutomaticSyncDialog, true);
				settings.Set(FieldsForAppConfig.shouldAddRelatingSongsToMyLibrary, shouldSync);
			}

			await ActivityHelper.RunOnBackgroundWithDialog(this.Context, AddToMyLibraryUtility.AddToMyLibraryAsync(this.talvora, content), GetString(Resource.String.common_save_in_my_library));

			var message = $"{this.GetString(Resource.String.visit_canvas_message)}\n\n{this.GetString(Resource.String.visit_canvas_message2)}";
			await DialogBuilder.ShowOkayDialog(this.Context, Resource.String.common_save_in_my_library, message);

			DismissAllowingStateLoss();
		}

		private async void OnRemoveFromMyLibraryClicked(object sender, EventArgs e)
		{
			if (this.talvora?.ConnectionInfo == null)
			{
				Dismiss();
				return;
			}

			// The removal runs inside Task.Run, off the UI thread. Only songs and library albums
			// are removed; any other item does nothing but still gets the result message.
			await ActivityHelper.RunOnBackgroundWithDialog(this.Context, Task.Run(async () =>
			{
				var item = this.Item;

				if (item is ISong song)
				{
					await AddToMyLibraryUtility.RemoveFromMyLibraryAsync(this.talvora.ConnectionInfo, song);
				}
				else if (item is IAlbumFromDB albumFromDB)
				{
					await AddToMyLibraryUtility.RemoveFromMyLibraryAsync(this.talvora.ConnectionInfo, albumFromDB);
				}
			}), GetString(Resource.String.common_remove_from_my_library));

			var message = $"{this.GetString(Resource.String.visit_canvas_message3)}\n\n{this.GetString(Resource.String.visit_canvas_message2)}";
			await DialogBuilder.ShowOkayDialog(this.Context, Resource.String.common_remove_from_my_library, message);

			DismissAllowingStateLoss();
		}

		/// <summary>
		/// Sends Item to the controller call for its type with the given position option. It
		/// returns a message only for streaming albums and playlists; every other case, including a
		/// missing talvora or controller, returns null. ConfigureAwait(false) lets continuations
		/// leave the UI thread, so the calling handlers do their UI work after
		/// RunOnBackgroundWithDialog.
		/// </summary>
		private async Task<string?> AddToQueueAsync(OptionForAddPosition option)
		{
			var talvora = this.talvora;
			var controller = this.controller;

			if (talvora == null || controller == null)
			{
				return null;
			}

			// Song
			if (this.Item is ISongFromDB song)
			{
				await controller.AddAsync(song, option).ConfigureAwait(false);
			}
			// Artist
			else if (this.Item is IArtistFromDB artist)
			{
				await controller.AddArtistAsync(artist, talvora.ArtistManager, option).ConfigureAwait(false);
			}
			// Album
			else if (this.Item is IAlbumFromDB album)
			{
				await controller.AddAlbumAsync(album, option).ConfigureAwait(false);
			}
			// Genre
			else if (this.Item is IGenreFromDB genre)
			{
				await controller.AddGenreAsync(genre, talvora.GenreManager, option).ConfigureAwait(false);
			}
			// Composer
			else if (this.Item is IComposerFromDB composer)
			{
				await controller.AddComposerAsync(composer, talvora.ComposerManager, option).ConfigureAwait(false);
			}
			// Conductor
			else if (this.Item is IConductorFromDB conductor)
			{
				await controller.AddConductorAsync(conductor, talvora.ConductorManager, option).ConfigureAwait(false);
			}
			// Enhanced Quality
			else if (this.Item is string path)
			{
				await controller.AddAsync(path, option).ConfigureAwait(false);
			}
			// Streaming Track
			else if (this.Item is IStreamingTrack streamingItem)
			{
				await controller.AddAsync(streamingItem, option).ConfigureAwait(false);
			}
			// Streaming Album
			else if (this.Item is IStreamingAlbum streamingAlbum)
			{
				var songs = await streamingAlbum.LoadAllSongsAsync().ConfigureAwait(false);
				// All songs are loaded first so GetPlayableTracks can filter them; its out message
				// describes any tracks left out.
				var playable = streamingAlbum.GetPlayableTracks(out var message);
				await controller.AddRangeAsync(playable, option).ConfigureAwait(false);

				return this.GetMessage(songs, playable, streamingAlbum.AlbumTitle, message);
			}
			// Streaming Playlist
			else if (this.Item is IStreamingPlaylist streamingPlaylist)
			{
				var songs = await streamingPlaylist.LoadAllSongsAsync().ConfigureAwait(false);
				var playable = streamingPlaylist.GetPlayableTracks(out var message);
				await controller.AddRangeAsync(playable, option).ConfigureAwait(false);

				return this.GetMessage(songs, playable, streamingPlaylist.Name, message);
			}
			// Song List
			else if (this.Item is IReadOnlyList<IPlayableItem> playables)
			{
				await controller.AddRangeAsync(playables, option).ConfigureAwait(false);
			}
			// Playable Folder
			else if (this.Item is PlayableFolder playableFolder)
			{
				var playableFilePaths = playableFolder.PlayableFilePaths;
				await controller.AddRangeAsync(playableFilePaths, option).ConfigureAwait(false);
			}

			return null;
		}

		/// <summary>
		/// No message means there is nothing to show. When tracks were dropped, for example 12
		/// loaded and 10 playable, the message gets a failed-to-add heading with the title; when
		/// the counts are equal it is returned unchanged.
		/// </summary>
		private string? GetMessage<T>(IReadOnlyCollection<T> songs, IReadOnlyCollection<T> playable, string title, string? message)
		{
			if (string.IsNullOrEmpty(message))
			{
				return null;
			}

			if (songs.Count != playable.Count)
			{
				return $"{GetString(Resource.String.common_title_failed_to_add_album_format, title)}\n\n{message}";
			}

			return message;
		}

		/// <summary>
		/// Uses the artist's stored counts unless the UI is filtered, in which case both counts are
		/// recomputed with the current filter; for example, 3 albums and 27 songs are passed to the
		/// count format.
		/// </summary>
		private string GetAlbumAndSongCount(IArtistFromDB artist)
		{
			var albumCount = artist.CountOfAlbums;
			var songCount = artist.CountOfSongs;
			if (UIStatus.IsFiltered && this.talvora != null && this.talvora.AlbumManager != null && this.talvora.SongManager != null)
			{
				albumCount = this.talvora.AlbumManager.GetAlbumCountOfArtist(artist.dbID, this.talvora.Managers.Filter);
				songCount = this.talvora.SongManager.GetSongCountOfArtist(artist.dbID, this.talvora.Managers.Filter);
			}

			return this.GetAlbumAndSongCount(albumCount, songCount);
		}

		/// <summary>
		/// Same rule as the artist overload, applied to genres.
		/// </summary>
		private string GetAlbumAndSongCount(IGenreFromDB genre)
		{
			var albumCount = genre.CountOfAlbums;
			var songCount = genre.CountOfSongs;
			if (UIStatus.IsFiltered && this.talvora != null && this.talvora.AlbumManager != null && this.talvora.SongManager != null)
			{
				albumCount = this.talvora.AlbumManager.GetAlbumCountOfGenre(genre.dbID, this.talvora.Managers.Filter);
				songCount = this.talvora.SongManager.GetSongCountOfGenre(genre.dbID, this.talvora.Managers.Filter);
			}

			return this.GetAlbumAndSongCount(albumCount, songCount);
		}

		private string GetAlbumAndSongCount(int albumCount, int songCount)
		{
			return string.Format(GetString(Resource.String.common_album_and_song_count_format), albumCount, songCount);
		}

		private void OpenPdfViewer(string pdfUrl)
		{
			var intent = new Intent(this.Context, typeof(PdfViewerActivity));
			intent.PutExtra("url", pdfUrl);

			this.StartActivity(intent);
		}
	}
}

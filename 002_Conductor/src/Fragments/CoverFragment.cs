/*
 * Shows the cover image for one playable item and forwards taps on it to the player screen.
 * Setting Song refills the cover at once, and OnViewCreated fills it again after OnCreateView has
 * bound the ImageView. FillCover picks the loader by the item's runtime type: database tracks,
 * streaming tracks, other items with a FrontCover file path, and finally a default album image for
 * anything else or for null.
 */
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Talvora.Core;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Data.DB;
using Conductor.Activities;
using Conductor.Util;
using Bumptech.Glide;
using System;

namespace Conductor.Fragments
{
	class CoverFragment : Fragment
	{
		ImageView cover;

		public IPlayableItem Song
		{
			get => _song;
			set
			{
				_song = value;
				FillCover(_song);
			}
		}
		IPlayableItem _song;

		/// <summary>
		/// Passed only to the local database cover loader; streaming covers always load at XL size.
		/// </summary>
		public CoverUtil.CoverType Usage { get; set; }

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_cover, null);
			cover = view.FindViewById<ImageView>(Resource.Id.cover);
			cover.Click += Cover_Click;
			return view;
		}

		void Cover_Click(object sender, EventArgs e)
		{
			PlayerActivity.Instance?.OnCoverClicked();
		}

		public override async void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			await FillCover(Song);
		}

		async Task FillCover(IPlayableItem song)
		{
			if (song is PlayingTrackFromDB)
			{
				CoverUtil.FillCoverForLocal((PlayingTrackFromDB)song, cover, null, Usage);
			}
			else if (song is IStreamingTrack)
			{
				await CoverUtil.FillCoverForStreaming(
					(IStreamingTrack)song, cover, null, ImageSize.XL);
			}
			else if (song != null)
			{
				var item = song;
				Activity.RunOnUiThread(() =>
				{
					if (item.FrontCover is string filePath)
					{
						GlideUtility.CrossFade(
							GlideUtility.Placeholder(Glide.With(this).Load(filePath), false)).Into(cover);
					}
					else
					{
						CoverUtil.SetDefaultAlbumImage(cover);
					}
				});
			}
			else
			{
				CoverUtil.SetDefaultAlbumImage(cover);
			}
		}
	}
}

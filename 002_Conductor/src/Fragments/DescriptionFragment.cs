using System;
using Android.App;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Talvora.Core;
using Talvora.Core.Data.Services;
using Talvora.Core.Utility;
using Conductor.Activities;
using Conductor.Fragments.Details;
using Plugin.InAppBilling;
using Talvora.Core.Contents.Streaming;
using System.Threading.Tasks;
using Android.Text.Method;
using Java.Lang;

namespace Conductor.Fragments
{
	class DescriptionFragment : AndroidX.Fragment.App.Fragment
	{
		TextView title;

		public IStreamingArtist Artist { get; set; }

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_description, null);
		}

		public override async void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			title = view.FindViewById<TextView>(Resource.Id.title);

			// Artist must be set before the view is created, since it is passed here and its
			// ServiceType is read below.
			string bio = await ArtistUtility.LoadBio(Artist);

			title.MovementMethod = new TextViewLinkHandler()
							{ ContentType = Artist.ServiceType, Activity = Activity };
			title.TextFormatted = Html.FromHtml(bio, FromHtmlOptions.ModeLegacy);
		}
	}

	class TextViewLinkHandler : TextViewLinkHandlerBase
	{
		public Activity Activity { get; set; }
		public ContentType ContentType { get; set; }

		public override async void OnLinkClick(string url)
		{
			var service = ServiceManager.it[ContentType];

			IStreamingArtist artist = null;
			IStreamingAlbum album = null;

			// The lookup runs inside a progress dialog; the lambda only fills the captured artist
			// or album, and navigation happens after the await. Any other URL scheme leaves both
			// null, so nothing opens.
			await ActivityHelper.RunOnBackgroundWithDialog(Activity, Task.Run(async () =>
			{
				if (url.StartsWith("artist://"))
				{
					string id = url.Replace("artist://", string.Empty);
					artist = await service.GetArtistWithIDAsync(id);
				}
				else if (url.StartsWith("album://"))
				{
					string id = url.Replace("album://", string.Empty);
					album = await service.GetAlbumWithIDAsync(id);
				}
			}));

			if (artist != null)
			{
				(Activity as IFragmentNavigator)
					?.PushFragment(new StreamingArtistDetailFragment { Artist = artist });
			}
			else if (album != null)
			{
				(Activity as IFragmentNavigator)
					?.PushFragment(new StreamingAlbumDetailFragment { Album = album });
			}
		}
	}
}

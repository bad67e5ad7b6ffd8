/*
 * Sets up a song fragment's floating more button: hidden and left unwired when the fragment has no
 * songs, otherwise shown and bound to OnMoreButtonClicked.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Talvora.Core;
using Talvora.Core.Data.DB;
using Talvora.Core.Player;
using Google.Android.Material.FloatingActionButton;

namespace Conductor.Fragments
{
	public static class ISongFragmentUtility
	{
		public static void OnViewCreated(this ISongFragment fragment, View view)
		{
			if (view == null) return;

			var moreButton = view.FindViewById<FloatingActionButton>(
					Resource.Id.more_button);

			bool hasSongs = fragment.HasSongs;

			moreButton.Visibility = hasSongs ? ViewStates.Visible : ViewStates.Gone;

			if (hasSongs == false)
			{
				Android.Util.Log.Debug("ISongFragmentUtility", "This ISongFragment has no songs.");
				return;
			}

			// Removing before adding keeps exactly one handler even when this runs again for the
			// same view.
			moreButton.Click -= fragment.OnMoreButtonClicked;
			moreButton.Click += fragment.OnMoreButtonClicked;
		}
	}
}

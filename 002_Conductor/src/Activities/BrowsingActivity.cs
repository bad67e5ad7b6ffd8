using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Data.Services;
using Conductor.Fragments;
using Conductor.Fragments.Details;
using Fragment = AndroidX.Fragment.App.Fragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;

namespace Conductor.Activities
{
	[Activity(Label = "BrowsingActivity", ScreenOrientation = ScreenOrientation.Portrait)]
	internal class BrowsingActivity : TalvoraBaseActivity, IFragmentNavigator
	{
		TextView title;
		ImageView close;
		string id;
		string name;
		Talvora.Core.ContentType service;

		protected override async void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.activity_browsing);

			close = FindViewById<ImageView>(Resource.Id.close);
			close.Click += Close_Click;

			id = Intent.GetStringExtra("Id");
			// The service travels as an int extra and is cast back to the enum; it picks which
			// provider ServiceManager.it hands to the fetch methods.
			service = (Talvora.Core.ContentType)Intent.GetIntExtra("Service", -1);
			name = Intent.GetStringExtra("Name");
			title = FindViewById<TextView>(Resource.Id.title);
			SetTitle();
			// Task.Run with blocking Wait calls keeps the fetch off the UI thread; an id with
			// neither prefix loads nothing.
			await ActivityHelper.RunOnBackgroundWithDialog(this, Task.Run(() =>
			{
				var artistHeader = "artist://";
				var albumHeader = "album://";

				if (id.StartsWith(artistHeader))
				{
					ShowArtistDetail(id.Replace(artistHeader, string.Empty)).Wait();
				}
				else if (id.StartsWith(albumHeader))
				{
					ShowAlbumDetail(id.Replace(albumHeader, string.Empty)).Wait();
				}

			}));
		}

		void SetTitle()
		{
			var text = name;
			if (string.IsNullOrEmpty(text))
				return;
			var span = new SpannableString(text);
			span.SetSpan(new ForegroundColorSpan(Colors.AccentColor), 0, text.Length, 0);
			title.TextFormatted = span;
		}

		async Task ShowArtistDetail(string id)
		{
			// After ConfigureAwait(false) the rest may run off the UI thread, hence RunOnUiThread
			// for the title; a null result leaves the container empty.
			var streamingArtist = await ServiceManager.it[service].GetArtistWithIDAsync(id).ConfigureAwait(false);
			if (streamingArtist == null)
				return;

			ReplaceFragment(new StreamingArtistDetailFragment
			{
				Artist = streamingArtist
			});

			// A name passed by the caller wins over the fetched one.
			if (!string.IsNullOrEmpty(name))
				return;

			name = streamingArtist.ArtistName;
			RunOnUiThread(() => SetTitle());
		}

		async Task ShowAlbumDetail(string id)
		{
			var streamingAlbum = await ServiceManager.it[service].GetAlbumWithIDAsync(id).ConfigureAwait(false);
			if (streamingAlbum == null)
				return;

			ReplaceFragment(new StreamingAlbumDetailFragment
			{
				Album = streamingAlbum
			});

			if (!string.IsNullOrEmpty(name))
				return;

			name = streamingAlbum.AlbumTitle;
			RunOnUiThread(() => SetTitle());
		}

		void Close_Click(object sender, EventArgs e)
		{
			var intent = new Intent(this, typeof(MainActivity));
			intent.AddFlags(ActivityFlags.ClearTop);
			StartActivity(intent);
		}

		/// <summary>
		/// Not added to the back stack, so back here leaves the activity instead of undoing the
		/// swap.
		/// </summary>
		void ReplaceFragment(Fragment fragment)
		{
			var transaction = SupportFragmentManager.BeginTransaction();
			transaction.Replace(Resource.Id.container, fragment);
			transaction.Commit();
		}

		public void OnBackStackChanged(FragmentManager manager)
		{
			SetTitle();
		}

		/// <summary>
		/// Hiding rather than replacing keeps the current fragment alive; AddToBackStack lets back
		/// pop the new one and show the hidden one again.
		/// </summary>
		public void PushFragment(Fragment fragment)
		{
			var manager = SupportFragmentManager;
			var hidden = manager.FindFragmentById(Resource.Id.container);
			var transaction = manager.BeginTransaction();
			transaction.SetTransition(FragmentTransaction.TransitFragmentOpen);
			transaction.Hide(hidden);
			transaction.Add(Resource.Id.container, fragment);
			transaction.AddToBackStack(null);
			transaction.Commit();
		}
	}
}

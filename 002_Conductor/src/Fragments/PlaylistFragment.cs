/*
 * Lists the connected player's playlists, with a recently-played entry first, and lets the user
 * load one into the queue or delete it. InitPlaylist fetches the names on a background task behind
 * a progress dialog, then builds a fresh PlaylistAdapter and wires its click events; it runs on
 * view creation, on every resume and on each connect. Row handlers map the tapped view to its
 * index in names and call the current controller. GoToQueueRequested is raised after a playlist is
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Talvora.Core.Player;
using Conductor.Adapters;
using Conductor.Util;
using Xamarin.Essentials;

namespace Conductor.Fragments
{
	public class PlaylistFragment : Fragment
	{
		/// <summary>
		/// Formatted with 2000 on the first view creation and then reused by every instance.
		/// </summary>
		static string RecentlyPlayed2000;
		RecyclerView recyclerView;
		/// <summary>
		/// After InitPlaylist, index 0 holds the recently-played entry and the rest mirror
		/// controller.PlaylistNames in order, each with isEditing false.
		/// </summary>
		List<(string name, bool isEditing)> names;
		PlaylistAdapter adapter;

		public event EventHandler GoToQueueRequested;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_playlist, null);
		}

		/// <summary>
		/// The connection handlers subscribed here are removed in OnDestroyView.
		/// </summary>
		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			if (RecentlyPlayed2000 == null)
				RecentlyPlayed2000 = GetString(Resource.String.recently_played, 2000);

			TalvoraHelper.TalvoraConnected += OnTalvoraConnected;
			TalvoraHelper.TalvoraDisconnected += OnTalvoraDisconnected;

			recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
			recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
			recyclerView.SetItemAnimator(new DefaultItemAnimator());

			InitPlaylist(TalvoraHelper.CurrentTalvora);
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();

			TalvoraHelper.TalvoraConnected -= OnTalvoraConnected;
			TalvoraHelper.TalvoraDisconnected -= OnTalvoraDisconnected;
		}

		public override void OnResume()
		{
			base.OnResume();
			InitPlaylist(TalvoraHelper.CurrentTalvora);
		}

		#region Methods
		async Task InitPlaylist(ITalvora talvora)
		{
			var controller = talvora?.Controller;
			if (controller == null) return;

			await ActivityHelper.RunOnBackgroundWithDialog(Context, Task.Run(async () =>
			{
				await controller.LoadPlaylistNamesAsync();

				// For example playlists A and B become [recently played, A, B].
				names = controller.PlaylistNames.Select(x => (x, false)).ToList();
				names.Insert(0, (RecentlyPlayed2000, false));
			}));

			adapter = new PlaylistAdapter(names);
			adapter.ItemClick += Adapter_ItemClick;
			adapter.DeleteClick += Adapter_DeleteClick;
			adapter.EditClick += Adapter_EditClick;

			recyclerView.SetAdapter(adapter);
			adapter.NotifyDataSetChanged();
		}

		async void Adapter_DeleteClick(object sender, EventArgs e)
		{
			var controller = TalvoraHelper.CurrentTalvora?.Controller;
			if (controller == null) return;
			// The tapped row's view gives its adapter position; positions outside names (-1 while
			// the list lays out) are ignored.
			int index = recyclerView.GetChildAdapterPosition((View)sender);
			if (index < 0 || index >= names.Count) return;

			if (!await DialogBuilder.ShowOkayCancelDialog(Context, Resource.String.delete,
														  Resource.String.playlist_are_you_sure_to_delete))
			{
				return;
			}

			// The name is read before the list changes; the row is dropped from names and from the
			// adapter only after the controller removal finishes.
			var name = names[index].name;
			await ActivityHelper.RunOnBackgroundWithDialog(Context,
					controller.RemovePlaylistAsync(name));

			names.RemoveAt(index);
			recyclerView.GetAdapter().NotifyItemRemoved(index);
		}

		void Adapter_EditClick(object sender, EventArgs e)
		{

		}

		async void Adapter_ItemClick(object sender, EventArgs e)
		{
			var controller = TalvoraHelper.CurrentTalvora?.Controller;
			if (controller == null) return;
			int index = recyclerView.GetChildAdapterPosition((View)sender);
			if (index < 0 || index >= names.Count) return;

			string name = names[index].name;

			// Index 0 loads the recently-played songs; any other row replaces the queue, e.g. row
			// 2 of [recently played, A, B] loads playlist B.
			await ActivityHelper.RunOnBackgroundWithDialog(Context,
					index == 0 ? controller.LoadRecentPlayedSongsPlaylistAsync()
							   : controller.ReplaceQueueWithPlaylistAsync(name));

			GoToQueueRequested?.Invoke(sender, EventArgs.Empty);
		}

		void OnTalvoraConnected(object sender, EventArgs e)
		{
			InitPlaylist((ITalvora)sender);
		}

		void OnTalvoraDisconnected(object sender, EventArgs e)
		{
			// Posted to the RecyclerView so clearing the list runs on the UI thread.
			recyclerView.Post(() => recyclerView.SetAdapter(null));
		}

		#endregion
	}
}

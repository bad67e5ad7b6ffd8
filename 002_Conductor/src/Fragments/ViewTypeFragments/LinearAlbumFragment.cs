/*
 * Shows the songs of a given set of albums as one flat list, each album as a header row followed
 * by its song rows. OnCreateView finds the views and the player controller. OnViewCreated then
 * loads each album's songs and builds the list that both the adapter and the click handlers index.
 * Typing in the search box hides song rows whose titles do not match. Taps resolve the tapped
 * row's position back into that same list to decide between song and album.
 */
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Talvora.Core;
using Talvora.Core.Player;
using Conductor.Adapters;
using System.Collections.Generic;
using System.Linq;
using System;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace Conductor.Fragments.ViewTypeFragments
{
    class LinearAlbumFragment : Fragment
    {
        AutoCompleteTextView searchView;
        RecyclerView recyclerView;
        /// <summary>
        /// Header rows carry Section and Album with Song null, and song rows carry only Song;
        /// adapter positions index this list directly.
        /// </summary>
        List<SongWithSection> songsWithSection;
        SongSectionAdapter adapter;
        /// <summary>
        /// Must be set before OnViewCreated, which iterates it to build the rows.
        /// </summary>
        public IReadOnlyList<IAlbumFromDB> Albums { get; set; }

        ITalvora talvora;
        IPlayerController controller;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_album_by_album, null);

            searchView = view.FindViewById<AutoCompleteTextView>(Resource.Id.search_view);
            searchView.TextChanged += SearchView_TextChanged;

            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
            recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            recyclerView.SetItemAnimator(new DefaultItemAnimator());

            talvora = TalvoraHelper.CurrentTalvora;
            // Stays null when no current instance exists; the click handlers check for that.
            controller = talvora?.Controller;

            return view;
        }

        void SearchView_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Lowercasing both the key and the titles makes the match case-insensitive, so "lo"
            // shows "Hello". An empty key is contained in every title, so clearing the box shows
            // all songs again.
            var key = string.Concat(e.Text).ToLower();
            songsWithSection.ForEach(x =>
            {
                // Header rows hold no song and keep their visibility.
                if (x.Song is ISongFromDB song)
                    x.IsVisible = song.Title.ToLower().Contains(key);
            });
            // A full refresh, because any number of rows may have changed visibility.
            adapter.NotifyDataSetChanged();
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            songsWithSection = new List<SongWithSection>();
            foreach (var album in Albums)
            {
                // Songs are read only after LoadSongs has run for the album.
                album.LoadSongs();
                var albumSongs = album.Songs;
                // Two albums with 3 and 2 songs give a header at 0, songs at 1-3, a header at 4
                // and songs at 5-6.
                songsWithSection.Add(new SongWithSection() { Section = album.AlbumTitle, Album = album, Song = null });
                songsWithSection.AddRange(albumSongs.Select(x => new SongWithSection { Section = null, Album = null, Song = x }));
            }

            // The adapter gets this same list instance, so later IsVisible changes show after a
            // notify.
            adapter = new SongSectionAdapter(songsWithSection, 0, true);
            adapter.ItemClick += Adapter_ItemClick;
            adapter.MoreClick += Adapter_MoreClick;
            adapter.CoverClick += Adapter_CoverClick;
            recyclerView.SetAdapter(adapter);
            base.OnViewCreated(view, savedInstanceState);
        }

        /// <summary>
        /// Returns false for header rows, whose Song is null.
        /// </summary>
        bool TryGetSong(View sender, out ISongFromDB song)
        {
            var index = recyclerView.GetChildAdapterPosition(sender);
            var songWithSection = songsWithSection[index];
            song = songWithSection.Song;
            return song != null;
        }

        /// <summary>
        /// Only header rows carry an Album, so this succeeds only for them.
        /// </summary>
        bool TryGetAlbum(View sender, out IAlbumFromDB album)
        {
            var index = recyclerView.GetChildAdapterPosition(sender);
            var songWithSection = songsWithSection[index];
            album = songWithSection?.Album;
            return album != null;
        }

        /// <summary>
        /// Song rows open the popup for the song; otherwise a header row opens it for its album.
        /// </summary>
        private void Adapter_MoreClick(object sender, EventArgs e)
        {
            if (TryGetSong(sender as View, out ISongFromDB song))
            {
                var popup = ContentPopupFragment.NewInstance;
                popup.Item = song;
                popup.Show(ParentFragmentManager.BeginTransaction(), "SongFragmentBottomSheet");
            }
            else if (TryGetAlbum(sender as View, out IAlbumFromDB album))
            {
                var popup = ContentPopupFragment.NewInstance;
                popup.Item = album;
                popup.Show(ParentFragmentManager.BeginTransaction(), "AlbumFragmentBottomSheet");
            }
        }

        /// <summary>
        /// Without a player (controller null) a tap on a song does nothing.
        /// </summary>
        private async void Adapter_ItemClick(object sender, EventArgs e)
        {
            if (TryGetSong(sender as View, out ISongFromDB song) && controller != null)
                await controller.AddAsync(song);
        }

        /// <summary>
        /// Queues the song behind the current item without awaiting the result.
        /// </summary>
        private void Adapter_CoverClick(object sender, EventArgs e)
        {
            if (TryGetSong(sender as View, out ISongFromDB song))
                controller?.AddAsync(song, Talvora.Core.Player.OptionForAddPosition.BehindCurrentItem);
        }
    }
}

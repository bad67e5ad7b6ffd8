/*
 * Shows the detail pane for one search result, chosen by the fragment's arguments. OnCreateView
 * inflates the layout and reads the Id, ViewType and IsLocal arguments, then takes either a local
 * or a streaming path. The local path looks the item up by id in the current player's managers and
 * shows either album details or an album list. The streaming path ignores the id and takes the
 * item already held in SearchFragment's static properties. Both paths end in ReplaceFragment,
 * which places the chosen child fragment inside this pane.
 */
using System;
using Talvora.Core;
using Talvora.Core.Abstractions;
using Talvora.Core.Contents;
using Talvora.Core.Player;
using Conductor.Adapters;
using Conductor.Fragments.Details;
using Conductor.Util;
using AndroidX.Fragment.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Conductor.Fragments.Search
{
    internal class SearchDetailFragment : Fragment
    {
        ImageView close;
        EViewType viewType;
        int id;
        bool isLocal;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_search_detail, null);
            close = view.FindViewById<ImageView>(Resource.Id.close);
            close.Click += Close_Click;

            // When the bundle lacks these keys, Id falls back to -1, ViewType to the enum value 0
            // and IsLocal to true, so such a fragment takes the local path.
            id = Arguments.GetInt("Id", -1);
            viewType = (EViewType)Arguments.GetInt("ViewType", 0);
            isLocal = Arguments.GetBoolean("IsLocal", true);

            if (isLocal)
            {
                ShowLocalFragment();
            }
            else
            {
                ShowStreamingFragment();
            }

            return view;
        }

        private void ShowStreamingFragment()
        {
            // Streaming items are not looked up by id: the selection must already be stored in the
            // matching SearchFragment static property before this fragment is created. Only
            // Artist, Album and Playlist are handled here; any other view type leaves the
            // container empty.
            switch (viewType)
            {
                case EViewType.Artist:
                    var streamingArtist = SearchFragment.StreamingArtist;

                    // With no stored artist the method returns before any transaction, so the pane
                    // shows only its own layout and gives no message.
                    if (streamingArtist is null)
                    {
                        return;
                    }

                    ReplaceFragment(new StreamingArtistDetailFragment()
                    {
                        Artist = streamingArtist
                    });
                    break;
                case EViewType.Album:
                    var streamingAlbum = SearchFragment.StreamingAlbum;

                    if (streamingAlbum is null)
                    {
                        return;
                    }

                    ReplaceFragment(new StreamingAlbumDetailFragment()
                    {
                        Album = streamingAlbum
                    });
                    break;
                case EViewType.Playlist:
                    var streamingPlaylist = SearchFragment.StreamingPlaylist;

                    if (streamingPlaylist is null)
                    {
                        return;
                    }

                    ReplaceFragment(new StreamingPlaylistDetailFragment()
                    {
                        Playlist = streamingPlaylist
                    });
                    break;
            }
        }

        private void ShowLocalFragment()
        {
            // CurrentTalvora is dereferenced without a null check in every handled case.
            var talvora = TalvoraHelper.CurrentTalvora;

            switch (viewType)
            {
                case EViewType.Artist:
                    var artist = talvora.ArtistManager.GetArtistByID(id);
                    // An artist is shown as a list of its albums, not as its own page; the
                    // sub-manager limits the album query to that artist. The genre, composer and
                    // conductor cases below follow the same pattern.
                    var artistAlbums = (talvora.ArtistManager.GetSubManagerOf(artist)).GetAlbums();
                    ReplaceFragment(new Fragments.ViewTypeFragments.AlbumFragment() { Albums = artistAlbums });
                    break;
                case EViewType.Album:
                    var album = talvora.AlbumManager.GetAlbumByID(id);
                    // Album is the only local type that opens a details page rather than an album
                    // list.
                    ReplaceFragment(new AlbumDetailsFragment() { Album = album });
                    break;
                case EViewType.Genre:
                    var genre = talvora.GenreManager.GetGenreByID(id);
                    var genreAlbums = (talvora.GenreManager.GetSubManagerOf(genre)).GetAlbums();
                    ReplaceFragment(new Fragments.ViewTypeFragments.AlbumFragment() { Albums = genreAlbums });
                    break;
                case EViewType.Composer:
                    var composer = talvora.ComposerManager.GetComposerByID(id);
                    var composerAlbums = (talvora.ComposerManager.GetSubManagerOf(composer)).GetAlbums();
                    ReplaceFragment(new Fragments.ViewTypeFragments.AlbumFragment() { Albums = composerAlbums });
                    break;
                case EViewType.Conductor:
                    var conductor = talvora.ConductorManager.GetConductorByID(id);
                    var conductorAlbums = (talvora.ConductorManager.GetSubManagerOf(conductor)).GetAlbums();
                    ReplaceFragment(new Fragments.ViewTypeFragments.AlbumFragment() { Albums = conductorAlbums });
                    break;
                // Playlist and any other type have no local view, so no child fragment is added.
                default:
                    break;
            }
        }

        private void Close_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// ChildFragmentManager keeps the detail inside this fragment's own container. Commit
        /// schedules the transaction rather than applying it at once.
        /// </summary>
        private void ReplaceFragment(Fragment fragment)
        {
            ChildFragmentManager.BeginTransaction()
                .Replace(Resource.Id.fragment_container, fragment)
                .Commit();
        }
    }
}

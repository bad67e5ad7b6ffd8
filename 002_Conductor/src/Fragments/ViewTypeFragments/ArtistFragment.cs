/*
 * Lists artist-like entries in a vertical list. Tapping an entry opens its albums, and its "more"
 * button opens a popup. ArtistBaseFragment stores the list returned by GetManager and resolves
 * tapped positions against it, so each subclass only supplies the source list and its layout
 * resources. On a tap, the same list is cast to IDataManagerWithSubManager, so any list a subclass
 * returns must also implement that interface.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Talvora.Core;
using Talvora.Core.Contents;
using Talvora.Core.Player;
using Conductor.Adapters;

namespace Conductor.Fragments.ViewTypeFragments
{

    abstract class ArtistBaseFragment<TArtist> : ViewTypeFragment where TArtist : IArtistFromDB
    {
        /// <summary>
        /// Set in CreateAdapter and indexed by adapter position in both handlers, so it stays null
        /// until an adapter has been built.
        /// </summary>
        IReadOnlyList<TArtist> manager;

        /// <summary>
        /// Subclasses return the core's list for their view type; this list is also the object
        /// later cast to a sub-manager source.
        /// </summary>
        protected abstract IReadOnlyList<TArtist> GetManager(ITalvora talvora);

        protected ArtistBaseFragment(EViewType viewType) : base(viewType)
        {

        }

        protected override RecyclerView.Adapter CreateAdapter(ITalvora talvora)
        {
            manager = GetManager(talvora);
            // ArtistAdapter expects a list of IArtistFromDB, so the typed list is cast to that
            // element type.
            var adapter = new ArtistAdapter((IReadOnlyList<IArtistFromDB>)manager);

            adapter.ItemClick += OnItemClicked;
            adapter.MoreClick += OnMoreClicked;

            return adapter;
        }

        void OnItemClicked(object sender, EventArgs e)
        {
            var itemPosition = RecyclerView.GetChildAdapterPosition((View)sender);
            var item = manager[itemPosition];

            // The stored list is cast to its sub-manager interface so the tapped entry's albums
            // can be looked up.
            ShowAlbumOfArtist((IDataManagerWithSubManager<TArtist>)manager, item);
        }

        void OnMoreClicked(object sender, EventArgs e)
        {
            var itemPosition = RecyclerView.GetChildAdapterPosition((View)sender);
            var item = manager[itemPosition];

            var bottomSheetDialog = ContentPopupFragment.NewInstance;

            bottomSheetDialog.Item = item;

            // The popup tag is built from this fragment's ViewType, so each subclass uses a
            // different tag.
            bottomSheetDialog.Show(ParentFragmentManager.BeginTransaction(), $"{ViewType}FragmentBottomSheet");
        }

        /// <summary>
        /// Gets the artist's sub-manager, reads its albums, and shows them under the artist's name.
        /// </summary>
        public static void ShowAlbumOfArtist<T>(IDataManagerWithSubManager<T> manager, T artist) where T : IArtistFromDB
        {
            var subManager = manager.GetSubManagerOf(artist);
            var albums = subManager.GetAlbums();

            ShowAlbums(artist.ArtistName, albums);
        }
    }

    class ArtistFragment : ArtistBaseFragment<IArtistFromDB>
    {
        /// <summary>
        /// Takes the artist list from the connected core's ArtistManager.
        /// </summary>
        protected override IReadOnlyList<IArtistFromDB> GetManager(ITalvora talvora) => talvora.ArtistManager;

        public ArtistFragment() : base(EViewType.Artist)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_artistview, null);

            RecyclerView = view.FindViewById<RecyclerView>(Resource.Id.artist_recyclr_view);
            RecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            RecyclerView.SetItemAnimator(new DefaultItemAnimator());

            fastScroller = view.FindViewById<FastScroller>(Resource.Id.artist_fastscroller);

            // Fills the list through the base refresh path after the layout manager and fast
            // scroller are in place.
            UpdateRecyclerView(RecyclerView);

            return view;
        }
    }
}

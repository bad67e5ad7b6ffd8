/*
 * Shows genres in a grid with a fast scroller. Tapping a genre opens its albums, and a long press
 * opens a popup for it. CreateAdapter stores the genre manager, and both handlers index into it by
 * adapter position.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Talvora.Core;
using Talvora.Core.Contents;
using Talvora.Core.Player;
using Conductor.Adapters;
using Conductor.UI;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace Conductor.Fragments.ViewTypeFragments
{
    class GenreFragment : ViewTypeFragment
    {
        /// <summary>
        /// Set in CreateAdapter and stays null until an adapter has been built.
        /// </summary>
        IGenreManager manager;

        public GenreFragment() : base(EViewType.Genre)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_genreview, null);

            RecyclerView = view.FindViewById<RecyclerView>(Resource.Id.genre_recycler_view);

            RecyclerView.SetGridLayout(Context);

            fastScroller = view.FindViewById<FastScroller>(Resource.Id.genre_fastscroller);

            UpdateRecyclerView(RecyclerView);

            return view;
        }

        protected override RecyclerView.Adapter CreateAdapter(ITalvora talvora)
        {
            manager = talvora.GenreManager;

            var adapter = new GenreAdapter(manager);

            adapter.ItemClick += Adapter_ItemClick;
            adapter.ItemLongClick += OnItemLongClicked;

            return adapter;
        }

        /// <summary>
        /// Gets the genre's sub-manager and its albums, then shows them under the genre's name.
        /// This call passes true as ShowAlbums' third argument, which the artist path leaves out.
        /// </summary>
        public static void ShowAlbumOfGenre(IGenreManager manager, IGenreFromDB genre)
        {
            var subManager = manager.GetSubManagerOf(genre);
            var albums = subManager.GetAlbums();

            ShowAlbums(genre.Name, albums, true);
        }

        private void Adapter_ItemClick(object sender, EventArgs e)
        {
            var itemPosition = RecyclerView.GetChildAdapterPosition((View)sender);
            // The tapped view's adapter position is used directly as the index into the genre
            // manager.
            var item = manager[itemPosition];

            ShowAlbumOfGenre(manager, item);
        }

        void OnItemLongClicked(object sender, EventArgs e)
        {
            var itemPosition = RecyclerView.GetChildAdapterPosition((View)sender);
            var item = manager[itemPosition];

            var bottomSheetDialog = ContentPopupFragment.NewInstance;

            bottomSheetDialog.Item = item;

            // Shows the popup as a bottom sheet in the parent's fragment manager under a fixed
            // genre tag.
            bottomSheetDialog.Show(ParentFragmentManager.BeginTransaction(), "GenreFragmentBottomSheet");
        }
    }
}

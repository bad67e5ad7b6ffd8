/*
 * Lists every song held by the song manager of the current instance, through the shared view-type
 * base class. CreateAdapter takes the manager from the given instance and wires the item, more and
 * cover taps. Each tap maps its row position straight to a manager index. When the database opens
 * later, view setup runs again on the main thread, and OnDestroyView drops that subscription.
 */
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Talvora.Core;
using Talvora.Core.Contents;
using Talvora.Core.Player;
using Conductor.Adapters;
using System;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace Conductor.Fragments.ViewTypeFragments
{
    class SongFragment : ViewTypeFragment, ISongFragment
    {
        ISongManager manager;
        /// <summary>
        /// Kept so that OnDestroyView can unsubscribe the same delegate it added.
        /// </summary>
        EventHandler<bool> databaseOpenedHandler;

        public SongFragment() : base(EViewType.Song)
        {

        }

        /// <summary>
        /// Becomes true only once CreateAdapter has stored a manager.
        /// </summary>
        public bool HasSongs => manager != null;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_song, null);
            databaseOpenedHandler = (s, e) =>
            {
                // Whatever thread raises the event, the repeated setup runs on the main looper.
                new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
                {
                    this.OnViewCreated(view);
                });
            };
            TalvoraHelper.TalvoraDatabaseOpened += databaseOpenedHandler;

            RecyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
            RecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            RecyclerView.SetItemAnimator(new DefaultItemAnimator());

            fastScroller = view.FindViewById<FastScroller>(Resource.Id.fastscroller);
            UpdateRecyclerView(RecyclerView);
            fastScroller.SetRecyclerView(RecyclerView);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            this.OnViewCreated(view);
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Without this, later database openings would rerun setup on a view that is gone.
            TalvoraHelper.TalvoraDatabaseOpened -= databaseOpenedHandler;
        }

        protected override RecyclerView.Adapter CreateAdapter(ITalvora talvora)
        {
            manager = talvora.SongManager;
            var density = Resources.DisplayMetrics.Density;
            // Ten density-independent units in pixels, truncated: density 2.75 gives 27.
            var adapter = new SongAdapter(manager, (int)(density * 10), false);
            adapter.ItemClick += Item_Click;
            adapter.MoreClick += More_Click;
            adapter.CoverClick += Cover_Click;
            return adapter;
        }

        bool TryGetSong(View sender, out ISongFromDB song)
        {
            var index = RecyclerView.GetChildAdapterPosition(sender);
            // No manager, or a position at or past Count, yields no song; row positions are used
            // directly as manager indexes.
            if (manager == null || manager.Count <= index)
            {
                song = null;
                return false;
            }

            song = manager[index];
            return song != null;
        }

        private async void Item_Click(object sender, EventArgs e)
        {
            if (TryGetSong(sender as View, out ISongFromDB song))
                await controller?.AddAsync(song);
        }

        private void More_Click(object sender, EventArgs e)
        {
            if (TryGetSong(sender as View, out ISongFromDB song))
            {
                var popup = ContentPopupFragment.NewInstance;
                popup.Item = song;
                popup.Show(ParentFragmentManager.BeginTransaction(), "SongFragmentBottomSheet");
            }
        }

        private void Cover_Click(object sender, EventArgs e)
        {
            if (TryGetSong(sender as View, out ISongFromDB song))
                controller?.AddAsync(song, Talvora.Core.Player.OptionForAddPosition.BehindCurrentItem);
        }

        /// <summary>
        /// Opens the popup for the whole manager rather than for a single song.
        /// </summary>
        void ISongFragment.OnMoreButtonClicked(object sender, EventArgs e)
        {
            ContentPopupFragment.Show(manager, ParentFragmentManager, "SongFragmentBottomSheet");
        }
    }
}

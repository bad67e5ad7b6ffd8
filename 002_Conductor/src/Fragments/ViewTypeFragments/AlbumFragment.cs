/*
 * Shows albums in a RecyclerView as a list, a grid or a three-column small grid. Tapping an album
 * opens its details page, and a long press opens a popup for it. Items come from a fixed Albums
 * list when one is set before the view is built, and from the album manager otherwise. Once
 * CreateAdapter or ToggleItemViewType has set the manager field, click handlers resolve positions
 * against it instead of Albums. ToggleItemViewType replaces both the layout manager and the
 * adapter, and wires the click handlers to the new adapter again.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Talvora.Core;
using Conductor.Adapters;
using Talvora.Core.Contents;
using System.Collections.Generic;
using AndroidX.Transitions;
using Conductor.Fragments.Details;
using Fragment = AndroidX.Fragment.App.Fragment;
using Talvora.Core.Utility;
using Talvora.Core.UI;
using Conductor.UI;
using Talvora.Core.Player;

namespace Conductor.Fragments.ViewTypeFragments
{
    class AlbumFragment : ViewTypeFragment
    {
        /// <summary>
        /// Milliseconds since boot at the last tap that was accepted. Adapter_ItemClick uses it to
        /// drop taps that come within 500 ms of that one.
        /// </summary>
        private long lastClickTime = 0;

        /// <summary>
        /// When true, the grid layout is used, whatever album layout the browser currently has.
        /// </summary>
        public bool GridOnly { get; set; } = false;
        /// <summary>
        /// Fixed album list. When it is set before OnCreateView, an adapter is built directly over
        /// it and the manager path is skipped.
        /// </summary>
        public IReadOnlyList<IAlbumFromDB> Albums { get; set; } = null;
        /// <summary>
        /// Set only by CreateAdapter and ToggleItemViewType. While it is non-null, both click
        /// handlers index into it rather than into Albums.
        /// </summary>
        IAlbumManager manager;

        public AlbumFragment() : base(EViewType.Album)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_albumview, null);

            RecyclerView = view.FindViewById<RecyclerView>(Resource.Id.album_recycler_view);
            // The browser holds one shared album layout setting, so album views follow it unless
            // GridOnly forces the grid.
            var type = BrowserFragment.Instance.CurrentAlbumLayoutType;

            if (GridOnly)
            {
                type = LayoutType.Grid;
            }


            switch (type)
            {
                case LayoutType.List:
                    RecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
                    break;
                case LayoutType.Grid:
                    // Grid takes its column count from AlbumUtil for this context, while Small
                    // always uses three columns.
                    var spanCount = AlbumUtil.GetSpanCount(Context);
                    RecyclerView.SetLayoutManager(new GridLayoutManager(Context, spanCount));
                    break;
                case LayoutType.Small:
                    RecyclerView.SetLayoutManager(new GridLayoutManager(Context, 3));
                    break;
            }

            RecyclerView.SetItemAnimator(new DefaultItemAnimator());

            fastScroller = view.FindViewById<FastScroller>(Resource.Id.fastscroller);

            // With no fixed list, the view is filled through the base UpdateRecyclerView.
            // Otherwise an adapter over Albums is attached here using the layout chosen above.
            if (Albums == null)
            {
                UpdateRecyclerView(RecyclerView);
            }
            else
            {
                var adapter = new AlbumAdapter(Albums, type);

                adapter.ItemClick += Adapter_ItemClick;
                adapter.ItemLongClick += Adapter_ItemLongClick;

                RecyclerView.SetAdapter(adapter);
            }
          
            return view;
        }

        /// <summary>
        /// Stores the album manager, so from this point the click handlers index into it. The
        /// layout follows the same rule as OnCreateView: grid when GridOnly is set, the browser's
        /// setting otherwise.
        /// </summary>
        protected override RecyclerView.Adapter CreateAdapter(ITalvora talvora)
        {
            manager = talvora.AlbumManager;

            var adapter = new AlbumAdapter(manager, GridOnly ? LayoutType.Grid : BrowserFragment.Instance.CurrentAlbumLayoutType);

            adapter.ItemClick += Adapter_ItemClick;
            adapter.ItemLongClick += Adapter_ItemLongClick;

            return adapter;
        }

        static public void ShowDetailOfAlbum(IAlbumFromDB album)
        {
            // Collapses the browser's app bar with animation before the details page is pushed.
            // The null-conditionals let this run even when there is no browser or app bar.
            BrowserFragment.Instance?.AppBar?.SetExpanded(false, true);

            MainActivity.Instance.PushFragment(new AlbumDetailsFragment() { Album = album });
        }

        protected void Adapter_ItemClick(object sender, EventArgs e)
        {

            // Debounce example: if a tap was accepted at 10,000 ms, a tap at 10,300 ms is dropped
            // because 300 < 500. A tap at 10,600 ms is accepted and becomes the new reference
            // time.
            if (SystemClock.ElapsedRealtime() - lastClickTime < 500) return;
            lastClickTime = SystemClock.ElapsedRealtime();
            // The sender is the tapped item's view, and its adapter position is used as the index
            // into the data source.
            var itemPosition = RecyclerView.GetChildAdapterPosition((View)sender);

            // The manager takes priority whenever it is set, so Albums is read only while the
            // fragment is in fixed-list mode.
            var item = manager != null? manager[itemPosition] : Albums[itemPosition];

            ShowDetailOfAlbum(item);
        }

        protected void Adapter_ItemLongClick(object sender, EventArgs e)
        {
            // Unlike a tap, a long press has no 500 ms debounce.
            var itemPosition = RecyclerView.GetChildAdapterPosition((View)sender);

            var item = manager != null? manager[itemPosition] : Albums[itemPosition];

            var contentPopupFragment = ContentPopupFragment.NewInstance;

            contentPopupFragment.Item = item;

            contentPopupFragment.Show(ParentFragmentManager.BeginTransaction(), "AlbumFragmentBottomSheet");
        }

        public void ToggleItemViewType(LayoutType type)
        {
            // Re-reads the album manager from the connected core and leaves the view unchanged if
            // there is none. After a toggle, the list is always backed by the manager, even if a
            // fixed Albums list was shown before.
            manager = talvora?.AlbumManager;

            if (manager == null) return;

            AlbumAdapter adapter = null;

            switch (type)
            {
                case LayoutType.List:
                    {
                        adapter = new AlbumAdapter(manager, type);
                        RecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
                    }
                    break;

                case LayoutType.Grid:
                    {
                        adapter = new AlbumAdapter(manager, type);
                        var spanCount = AlbumUtil.GetSpanCount(Context);
                        RecyclerView.SetLayoutManager(new GridLayoutManager(Context, spanCount));
                    }
                    break;
                case LayoutType.Small:
                    {
                        adapter = new AlbumAdapter(manager, type);
                        var layoutManager = new GridLayoutManager(Context, 3);
                        RecyclerView.SetLayoutManager(layoutManager);
                    }
                    break;
            }


            // A new adapter has no subscribers yet, so the tap and long-press handlers are
            // attached again here.
            adapter.ItemClick += Adapter_ItemClick;
            adapter.ItemLongClick += Adapter_ItemLongClick;
            RecyclerView.SetAdapter(adapter);

            // The new adapter is also stored in the base Adapter property, in addition to being
            // set on the RecyclerView.
            Adapter = adapter;
        }
    }
}

/*
 * Base class for list pages that show one view type of the connected device's library in a
 * RecyclerView. UpdateRecyclerView binds the list and, if the current device already has managers,
 * builds and attaches an adapter right away. OnViewCreated subscribes to the database-opened and
 * disconnected events, which rebuild or clear Manager, Adapter and library. OnDestroyView removes
 * those handlers and the back-stack listener. FilterWith reruns the library filter in the
 * background and then refreshes the list.
 */
using System;
using System.Runtime;
using System.Threading.Tasks;
using System.Collections.Generic;

using Android.Views;
using Android.OS;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;

using Talvora.Core;
using Talvora.Core.Player;
using Talvora.Core.Contents;
using Xamarin.Essentials;

namespace Conductor.Fragments.ViewTypeFragments
{
    abstract class ViewTypeFragment : Fragment
    {
        protected FastScroller fastScroller;
        protected ILibrary library;
        protected ITalvora talvora;
        protected IPlayerController controller;

        /// <summary>
        /// The view type is fixed at construction and chooses which manager is taken from the
        /// device's Managers on every rebuild.
        /// </summary>
        protected ViewTypeFragment(EViewType viewType) => ViewType = viewType;


        /// <summary>
        /// Talvora를 Create/Connect하였을 때 불려진다.
        /// </summary>
        void OnTalvoraDatabaseOpened(object sender, bool opened)
        {
            // Only an opened notice rebuilds state. A closed notice leaves the current adapter as
            // it is.
            if (!opened)
                return;

            if (sender is ITalvora talvora)
            {
                this.talvora = talvora;
                controller = talvora.Controller;


                Manager = talvora.Managers[ViewType];
                Adapter = CreateAdapter(talvora);
                library = talvora.Managers;

                // When the page is hidden or has no list, the new adapter is only stored and is
                // not set on any RecyclerView here.
                if (!IsVisible)
                    return;

                if (RecyclerView == null)
                    return;

                // Post queues the binding on the view's UI thread, because this event may arrive
                // on another thread.
                RecyclerView.Post(() =>
                {
                    RecyclerView.SetAdapter(Adapter);

                    if (fastScroller != null && RecyclerView != null)
                        fastScroller.SetRecyclerView(RecyclerView);
                });
            }
        }

        /// <summary>
        /// Talvora와 끊어졌을 때 불려진다.
        /// </summary>
        void OnTalvoraDisconnected(object sender, EventArgs e)
        {
            // The references are cleared at once, but the list is detached later on the UI thread
            // through Post.
            Manager = null;
            Adapter = null;
            library = null;

            RecyclerView.Post(() =>
            {
                RecyclerView.SetAdapter(null);
            });
        }

        public IDataManager<IDatabaseItem> Manager { get; protected set; }
        public RecyclerView.Adapter Adapter { get; protected set; }
        public async Task FilterWith(DataFilter filter)
        {
            // Without a filter or a device library this does nothing, and the adapter is not
            // notified.
            if (filter == null || library == null)
                return;

            // The filter runs on a worker thread behind a progress dialog. The adapter is
            // refreshed only after it finishes, because the whole data set may have changed.
            await ActivityHelper.RunOnBackgroundWithDialog(Context, Task.Run(() => library?.FilterWith(filter, ViewType)));

            Adapter?.NotifyDataSetChanged();

            // The fast scroller is bound to the list again after the refresh.
            if (fastScroller != null && RecyclerView != null)
                fastScroller.SetRecyclerView(RecyclerView);
        }

        protected abstract RecyclerView.Adapter CreateAdapter(ITalvora talvora);
        protected EViewType ViewType { get; set; }
        public RecyclerView RecyclerView { get; set; }

        public void UpdateRecyclerView(RecyclerView recyclerView)
        {
            RecyclerView = recyclerView;

            talvora = TalvoraHelper.CurrentTalvora;

            if (talvora?.Managers != null)
            {
                Manager = talvora.Managers[ViewType];
                Adapter = CreateAdapter(talvora);
                library = talvora.Managers;
            }

            if (Adapter != null)
            {
                recyclerView.SetAdapter(Adapter);

                if (fastScroller != null && recyclerView != null)
                    fastScroller.SetRecyclerView(recyclerView);
            }

            // Back-stack changes of the parent manager are forwarded from here on, until
            // OnDestroyView removes the handler.
            ParentFragmentManager.BackStackChanged += OnFragmentManagerBackStackChanged;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            TalvoraHelper.TalvoraDatabaseOpened -= OnTalvoraDatabaseOpened;
            TalvoraHelper.TalvoraDisconnected -= OnTalvoraDisconnected;
            ParentFragmentManager.BackStackChanged -= OnFragmentManagerBackStackChanged;
        }

        /// <summary>
        /// Forwards back-stack changes to the hosting activity, but only when that activity
        /// implements IFragmentNavigator.
        /// </summary>
        void OnFragmentManagerBackStackChanged(object sender, EventArgs e) => (Activity as IFragmentNavigator)?.OnBackStackChanged((FragmentManager)sender);

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            if (fastScroller != null && RecyclerView != null)
                fastScroller.SetRecyclerView(RecyclerView);

            // 페이지가 생성될 때 현재 Talvora가 Manager를 Open했으면 Database를 Adapter의 DataSource로 등록한다.
            talvora = TalvoraHelper.CurrentTalvora;
            controller = talvora?.Controller;

            TalvoraHelper.TalvoraDatabaseOpened += OnTalvoraDatabaseOpened;      // Manager 가 Open되었을 때 처리.
            TalvoraHelper.TalvoraDisconnected += OnTalvoraDisconnected;          // Talvora가 끊어졌을 때 처리.
        }

        #region ShowAlbums
        /// <summary>
        /// The flag chooses LinearAlbumFragment or AlbumFragment for the same album list. The
        /// browser app bar is collapsed with animation, and then the list is pushed inside a titled
        /// wrapper page.
        /// </summary>
        public static void ShowAlbums(string title, IReadOnlyList<IAlbumFromDB> albums, bool showAsLinear = false)
        {
            Fragment fragment;

            if (showAsLinear)
            {
                fragment = new LinearAlbumFragment
                {
                    Albums = albums,
                };
            }
            else
            {
                fragment = new AlbumFragment
                {
                    Albums = albums,
                };
            }


            BrowserFragment.Instance?.AppBar?.SetExpanded(false, true);

            MainActivity.Instance.PushFragment(new WithTitleFragment
            {
                Title = title,
                Fragment = fragment,
            });
        }
        #endregion
    }
}

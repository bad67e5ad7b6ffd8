/*
 * Composer view built on the shared artist base. It takes its list from the core's composer
 * manager, shows entries in a plain vertical list with a fast scroller, and opens a composer's
 * albums on tap.
 */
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
    class ComposerFragment : ArtistBaseFragment<IComposerFromDB>
    {
        /// <summary>
        /// The base class casts this list to IDataManagerWithSubManager&lt;IComposerFromDB&gt; when
        /// an entry is tapped, so ComposerManager has to support that.
        /// </summary>
        protected override IReadOnlyList<IComposerFromDB> GetManager(ITalvora talvora) => talvora.ComposerManager;

        public ComposerFragment() : base(EViewType.Composer)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_composerview, null);

            RecyclerView = view.FindViewById<RecyclerView>(Resource.Id.composer_recycler_view);
            RecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            RecyclerView.SetItemAnimator(new DefaultItemAnimator());

            UpdateRecyclerView(RecyclerView);

            fastScroller = view.FindViewById<FastScroller>(Resource.Id.composer_fastscroller);

            return view;
        }
    }
}

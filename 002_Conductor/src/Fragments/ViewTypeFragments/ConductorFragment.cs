/*
 * Conductor view built on the shared artist base. It takes its list from the core's conductor
 * manager, shows entries in a plain vertical list with a fast scroller, and opens a conductor's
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
    class ConductorFragment : ArtistBaseFragment<IConductorFromDB>
    {
        /// <summary>
        /// The base class casts this list to IDataManagerWithSubManager&lt;IConductorFromDB&gt;
        /// when an entry is tapped, so ConductorManager has to support that.
        /// </summary>
        protected override IReadOnlyList<IConductorFromDB> GetManager(ITalvora talvora) => talvora.ConductorManager;

        public ConductorFragment() : base(EViewType.Conductor)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_conductorview, null);

            RecyclerView = view.FindViewById<RecyclerView>(Resource.Id.conductor_recycler_view);
            RecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            RecyclerView.SetItemAnimator(new DefaultItemAnimator());

            UpdateRecyclerView(RecyclerView);

            fastScroller = view.FindViewById<FastScroller>(Resource.Id.conductor_fastscroller);

            return view;
        }
    }
}

/*
 * Makes a smooth scroll stop with the target item centred. SmoothScrollToPosition starts a
 * CenterSmoothScroller instead of the standard one, and that scroller's offset rule lines the
 * item's middle up with the list's middle.
 */
using Android.Content;
using AndroidX.RecyclerView.Widget;

namespace Conductor.UI
{
    /// <summary>A linear layout whose smooth scroll brings the target item to the middle of the list.</summary>
    public class CenterLayoutManager : LinearLayoutManager
    {
        private readonly Context _context;

        public CenterLayoutManager(Context context) : base(context)
        {
            _context = context;
        }

        public override void SmoothScrollToPosition(RecyclerView recyclerView, RecyclerView.State state, int position)
        {
            var smoothScroller = new CenterSmoothScroller(_context) { TargetPosition = position };
            StartSmoothScroll(smoothScroller);
        }

        private class CenterSmoothScroller : LinearSmoothScroller
        {
            public CenterSmoothScroller(Context context) : base(context)
            {
            }

            public override int CalculateDtToFit(int viewStart, int viewEnd, int boxStart, int boxEnd, int snapPreference)
            {
                // Box centre minus view centre: with a box from 0 to 1000 and a view from 100 to
                // 200, it returns 500 - 150 = 350; snapPreference plays no part.
                return (boxStart + (boxEnd - boxStart) / 2) - (viewStart + (viewEnd - viewStart) / 2);
            }
        }
    }
}

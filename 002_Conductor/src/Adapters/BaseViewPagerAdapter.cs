/*
 * Feeds a ViewPager from a list of (fragment, title) pairs, where the position in the list is the
 * page index for both the fragment and its title.
 */
using System.Collections.Generic;

using AndroidX.Fragment.App;

namespace Conductor.Adapters
{
    internal class BaseViewPagerAdapter : FragmentStatePagerAdapter
    {
        private readonly List<(AndroidX.Fragment.App.Fragment, Java.Lang.ICharSequence)> pages;

        public BaseViewPagerAdapter(List<(AndroidX.Fragment.App.Fragment, Java.Lang.ICharSequence)> pages, FragmentManager manager)
            : base(manager)
        {
            this.pages = pages;
        }

        /// <summary>
        /// A null page list gives zero pages instead of failing.
        /// </summary>
        public override int Count => pages?.Count ?? 0;

        public override AndroidX.Fragment.App.Fragment GetItem(int position)
        {
            return pages[position].Item1;
        }

        public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            return pages[position].Item2;
        }
    }
}

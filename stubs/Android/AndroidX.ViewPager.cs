// Stand-in for AndroidX ViewPager (AndroidX.ViewPager.Widget).
using System;
using Android.Content;
using Android.Views;

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            return null;
        }
    }

    public class ViewPager : ViewGroup
    {
        private PagerAdapter _adapter;
        private int _currentItem;

        public ViewPager(Context context) : base(context)
        {
        }

        /// <summary>Setting it goes back to the first page.</summary>
        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                _currentItem = 0;
            }
        }

        public int CurrentItem
        {
            get => _currentItem;
            set
            {
                if (_currentItem != value)
                {
                    _currentItem = value;
                    PageSelected?.Invoke(this, new PageSelectedEventArgs(value));
                }
            }
        }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }
}

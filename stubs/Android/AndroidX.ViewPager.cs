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

        /// <summary>The page's view once it is made, or null.</summary>
        internal virtual View PageView(int position)
        {
            return null;
        }

        /// <summary>Makes the pages when the pager takes the adapter.</summary>
        internal virtual void Instantiate(ViewPager pager)
        {
        }

        /// <summary>Takes the pages out when the pager drops the adapter.</summary>
        internal virtual void Destroy(ViewPager pager)
        {
        }
    }

    /// <summary>Pages side by side, one shown: the current page's view is visible, the others gone.</summary>
    public class ViewPager : ViewGroup
    {
        private PagerAdapter _adapter;
        private int _currentItem;

        public ViewPager(Context context) : base(context)
        {
            ChildViewAdded += (s, e) => ShowCurrent();
        }

        /// <summary>Setting it makes the new adapter's pages (the old ones go) and goes back to the first page.</summary>
        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter?.Destroy(this);
                _adapter = value;
                _currentItem = 0;
                _adapter?.Instantiate(this);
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
                    ShowCurrent();
                    PageSelected?.Invoke(this, new PageSelectedEventArgs(value));
                }
            }
        }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        private void ShowCurrent()
        {
            for (var i = 0; i < (_adapter?.Count ?? 0); i++)
            {
                var view = _adapter.PageView(i);
                if (view != null)
                {
                    view.Visibility = i == _currentItem ? ViewStates.Visible : ViewStates.Gone;
                }
            }
        }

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

// Stand-in for the Material components (Google.Android.Material.*).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.AppBar
{
    public class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context) : base(context)
        {
        }

        public bool Expanded { get; private set; } = true;
        public int TotalScrollRange { get; set; }

        public event EventHandler<OffsetChangedEventArgs> OffsetChanged;

        public void SetExpanded(bool expanded, bool animated)
        {
            Expanded = expanded;
            // Ignores animated and raises OffsetChanged once, synchronously, with only the final
            // offset (0 or -TotalScrollRange), unlike Material's AppBarLayout, which reports
            // offsets from its layout as it scrolls or animates.
            OffsetChanged?.Invoke(this, new OffsetChangedEventArgs(this, expanded ? 0 : -TotalScrollRange));
        }

        public class OffsetChangedEventArgs : EventArgs
        {
            public OffsetChangedEventArgs(AppBarLayout appBarLayout, int verticalOffset)
            {
                AppBarLayout = appBarLayout;
                VerticalOffset = verticalOffset;
            }

            public AppBarLayout AppBarLayout { get; }
            public int VerticalOffset { get; }
        }
    }
}

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView : FrameLayout
    {
        private int _selectedItemId;

        public BottomNavigationView(Context context) : base(context)
        {
            Menu = new SimpleMenu(context);
        }

        public IMenu Menu { get; }

        /// <summary>Setting it selects that item as a tap would: NavigationItemSelected first.</summary>
        public int SelectedItemId
        {
            get => _selectedItemId;
            set
            {
                var item = Menu.FindItem(value);
                if (item == null)
                {
                    return;
                }
                var args = new NavigationItemSelectedEventArgs(true, item);
                NavigationItemSelected?.Invoke(this, args);
                if (args.Handled)
                {
                    _selectedItemId = value;
                    for (var i = 0; i < ChildCount; i++)
                    {
                        if (GetChildAt(i) is ItemView view)
                        {
                            view.Checked = view.Id == value;
                        }
                    }
                }
            }
        }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        /// <summary>The menu's items become its item views, with the items' ids; the first is selected.</summary>
        public void InflateMenu(int resId)
        {
            // Takes a menu with any number of items, unlike Material's BottomNavigationView, which
            // throws IllegalArgumentException when the menu has more than five.
            new MenuInflater().Inflate(resId, Menu);
            foreach (var item in ((SimpleMenu)Menu).Items)
            {
                AddView(new ItemView(Context, this) { Id = item.ItemId, Text = item.Title, Checked = ChildCount == 0 });
            }
            _selectedItemId = ((SimpleMenu)Menu).Items.Count > 0 ? ((SimpleMenu)Menu).Items[0].ItemId : 0;
        }

        /// <summary>An item on screen: its title, checked while selected; a tap selects it.</summary>
        internal sealed class ItemView : CompoundButton
        {
            private readonly BottomNavigationView _parent;

            public ItemView(Context context, BottomNavigationView parent) : base(context)
            {
                _parent = parent;
            }

            public override bool PerformClick()
            {
                _parent.SelectedItemId = Id;
                return true;
            }
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }
    }
}

namespace Google.Android.Material.BottomSheet
{
    public class BottomSheetDialogFragment : AndroidX.Fragment.App.DialogFragment
    {
    }
}

namespace Google.Android.Material.Chip
{
    public class Chip : CheckBox
    {
        public Chip(Context context) : base(context)
        {
        }
    }

    /// <summary>Chips of which one at most is checked.</summary>
    public class ChipGroup : ViewGroup
    {
        private static int _nextId = 1;

        /// <summary>As Android's ChipGroup does, gives a chip without an id one of its own; checking a chip unchecks the others.</summary>
        public ChipGroup(Context context) : base(context)
        {
            ChildViewAdded += (_, e) =>
            {
                if (e.Child is not Chip chip)
                {
                    return;
                }
                if (chip.Id == 0)
                {
                    chip.Id = _nextId++;
                }
                // Always single selection: checking one chip unchecks the rest, unlike Material's
                // ChipGroup, which does so only when singleSelection is set and by default lets
                // several chips be checked.
                chip.CheckedChange += (_, c) =>
                {
                    for (var i = 0; c.IsChecked && i < ChildCount; i++)
                    {
                        if (GetChildAt(i) is Chip other && other != chip)
                        {
                            other.Checked = false;
                        }
                    }
                };
            };
        }

        /// <summary>The checked chip's id, -1 when none is checked.</summary>
        public int CheckedChipId
        {
            get
            {
                for (var i = 0; i < ChildCount; i++)
                {
                    if (GetChildAt(i) is Chip chip && chip.Checked)
                    {
                        return chip.Id;
                    }
                }
                return -1;
            }
        }
    }
}

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : ImageView
    {
        public FloatingActionButton(Context context) : base(context)
        {
        }
    }
}

namespace Google.Android.Material.Tabs
{
    /// <summary>Tabs shown as its children (one TabView a tab, checked when selected); a tap on one selects it.</summary>
    public class TabLayout : HorizontalScrollView
    {
        private readonly List<Tab> _tabs = new List<Tab>();
        private Tab _selected;

        public TabLayout(Context context) : base(context)
        {
        }

        public AndroidX.ViewPager.Widget.ViewPager ViewPager { get; private set; }

        public int TabCount => _tabs.Count;

        public event EventHandler<TabSelectedEventArgs> TabSelected;

        public Tab NewTab()
        {
            return new Tab(this);
        }

        public void AddTab(Tab tab)
        {
            AddTab(tab, _tabs.Count == 0);
        }

        public void AddTab(Tab tab, bool setSelected)
        {
            tab.Position = _tabs.Count;
            _tabs.Add(tab);
            AddView(tab.View);
            if (setSelected)
            {
                tab.Select();
            }
        }

        public Tab GetTabAt(int index)
        {
            return index >= 0 && index < _tabs.Count ? _tabs[index] : null;
        }

        public void RemoveAllTabs()
        {
            _tabs.Clear();
            _selected = null;
            RemoveAllViews();
        }

        public void SetupWithViewPager(AndroidX.ViewPager.Widget.ViewPager viewPager)
        {
            SetupWithViewPager(viewPager, true);
        }

        /// <summary>One tab a page, titled by the adapter; the pager's page is the selected tab, and the other way round.</summary>
        public void SetupWithViewPager(AndroidX.ViewPager.Widget.ViewPager viewPager, bool autoRefresh)
        {
            if (ViewPager != null)
            {
                ViewPager.PageSelected -= OnPageSelected;
            }
            ViewPager = viewPager;
            RemoveAllTabs();
            // autoRefresh is ignored, so tabs are built once from the adapter's current pages,
            // unlike Material's TabLayout, which with autoRefresh rebuilds them when the adapter's
            // data changes.
            var adapter = viewPager?.Adapter;
            for (var i = 0; i < (adapter?.Count ?? 0); i++)
            {
                AddTab(NewTab().SetText(adapter.GetPageTitleFormatted(i)?.ToString()), i == viewPager.CurrentItem);
            }
            if (viewPager != null)
            {
                viewPager.PageSelected += OnPageSelected;
            }
        }

        private void OnPageSelected(object sender, AndroidX.ViewPager.Widget.ViewPager.PageSelectedEventArgs e)
        {
            GetTabAt(e.Position)?.Select();
        }

        /// <summary>Selecting the selected tab again does nothing, as on Android (no TabReselected here).</summary>
        private void Select(Tab tab)
        {
            if (_selected == tab)
            {
                return;
            }
            if (_selected != null)
            {
                _selected.View.Checked = false;
            }
            _selected = tab;
            tab.View.Checked = true;
            if (ViewPager != null)
            {
                ViewPager.CurrentItem = tab.Position;
            }
            TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
        }

        public class Tab : Java.Lang.Object
        {
            private readonly TabLayout _parent;

            internal Tab(TabLayout parent)
            {
                _parent = parent;
                View = new TabView(parent.Context, this);
            }

            public int Position { get; internal set; } = -1;
            public string Text { get; private set; }

            internal TabView View { get; }

            public Tab SetText(int resId)
            {
                return SetText(_parent.Context.GetString(resId));
            }

            public Tab SetText(string text)
            {
                Text = text;
                View.Text = text;
                return this;
            }

            public void Select()
            {
                _parent.Select(this);
            }
        }

        /// <summary>The tab on screen: its text, checked while selected.</summary>
        internal sealed class TabView : CompoundButton
        {
            private readonly Tab _tab;

            public TabView(Context context, Tab tab) : base(context)
            {
                _tab = tab;
            }

            public override bool PerformClick()
            {
                _tab.Select();
                return true;
            }
        }

        public class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab tab)
            {
                Tab = tab;
            }

            public Tab Tab { get; }
        }
    }
}

namespace Google.Android.Material.TextField
{
    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context) : base(context)
        {
        }

        public string Hint { get; set; }
        public bool ErrorEnabled { get; set; }
        /// <summary>
        /// Setting Error leaves ErrorEnabled as it is, unlike Material's TextInputLayout, which
        /// turns error display on when given a non-empty error.
        /// </summary>
        public string Error { get; set; }
    }
}

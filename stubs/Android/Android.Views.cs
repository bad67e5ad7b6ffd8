// Stand-in for Android: Android.Views and Android.Views.InputMethods.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Views
{
    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper()
        {
        }

        public ContextThemeWrapper(Context baseContext, int themeResId)
        {
            BaseContext = baseContext;
            ThemeResId = themeResId;
        }

        public Context BaseContext { get; }
        public int ThemeResId { get; }
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        Center = 17,
        Start = 8388611
    }

    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 1024
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0,
        Hidden = 1
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2
    }

    public enum Keycode
    {
        VolumeUp = 24,
        VolumeDown = 25
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public Android.Content.Res.Resources Resources => Context.Resources;
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Selected { get; set; }
        public bool LongClickable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public float Alpha { get; set; } = 1;
        public float PivotX { get; set; }
        public float PivotY { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int MeasuredWidth => Width;
        public int MeasuredHeight => Height;
        public int ScrollX { get; set; }
        public int ScrollY { get; set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public Drawable Background { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public IViewParent Parent { get; internal set; }

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public event EventHandler<ScrollChangeEventArgs> ScrollChange;

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindView(id);
        }

        public View FindViewById(int id)
        {
            return FindView(id);
        }

        internal virtual View FindView(int id)
        {
            return Id == id ? this : null;
        }

        public void SetMinimumWidth(int minWidth)
        {
        }

        public void SetMinimumHeight(int minHeight)
        {
        }

        public float GetX()
        {
            return X;
        }

        public Android.OS.IBinder WindowToken => null;
        public float X { get; set; }
        public float Y { get; set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        /// <summary>Runs the click handlers, as a tap does.</summary>
        public virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public bool RequestFocus()
        {
            return FocusableInTouchMode;
        }

        public void ClearFocus()
        {
        }

        public void Invalidate()
        {
        }

        protected virtual void OnDraw(Android.Graphics.Canvas canvas)
        {
        }

        public bool ShowContextMenu(float x, float y)
        {
            return false;
        }

        /// <summary>Runs the action; the UI thread's queue comes with the host.</summary>
        public bool Post(Action action)
        {
            action();
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            action();
            return true;
        }

        public ViewPropertyAnimator Animate()
        {
            return new ViewPropertyAnimator(this);
        }

        public interface IOnTouchListener : Android.Runtime.IJavaObject
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }

        public class ScrollChangeEventArgs : EventArgs
        {
        }
    }

    public interface IViewParent : Android.Runtime.IJavaObject
    {
    }

    /// <summary>Animate(): the property is set at once.</summary>
    public class ViewPropertyAnimator : Java.Lang.Object
    {
        private readonly View _view;

        internal ViewPropertyAnimator(View view)
        {
            _view = view;
        }

        public ViewPropertyAnimator Alpha(float value)
        {
            _view.Alpha = value;
            return this;
        }
    }

    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => _children.Count;

        public event EventHandler<ChildViewAddedEventArgs> ChildViewAdded;
        public event EventHandler<ChildViewRemovedEventArgs> ChildViewRemoved;

        public View GetChildAt(int index)
        {
            return index >= 0 && index < _children.Count ? _children[index] : null;
        }

        public int IndexOfChild(View child)
        {
            return _children.IndexOf(child);
        }

        public void AddView(View child)
        {
            child.Parent = this;
            _children.Add(child);
            ChildViewAdded?.Invoke(this, new ChildViewAddedEventArgs(this, child));
        }

        public void RemoveView(View child)
        {
            if (_children.Remove(child))
            {
                child.Parent = null;
                ChildViewRemoved?.Invoke(this, new ChildViewRemovedEventArgs(this, child));
            }
        }

        public void RemoveAllViews()
        {
            while (_children.Count > 0)
            {
                RemoveView(_children[_children.Count - 1]);
            }
        }

        internal override View FindView(int id)
        {
            if (Id == id)
            {
                return this;
            }
            foreach (var child in _children)
            {
                var found = child.FindView(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }

        public class ChildViewAddedEventArgs : EventArgs
        {
            public ChildViewAddedEventArgs(View parent, View child)
            {
                Parent = parent;
                Child = child;
            }

            public View Parent { get; }
            public View Child { get; }
        }

        public class ChildViewRemovedEventArgs : EventArgs
        {
            public ChildViewRemovedEventArgs(View parent, View child)
            {
                Parent = parent;
                Child = child;
            }

            public View Parent { get; }
            public View Child { get; }
        }
    }

    /// <summary>Builds views from layout resources; the layouts come with the host.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        internal LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = new ViewGroup(Context);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();
        public View DecorView { get; } = new ViewGroup(null);
        public WindowManagerFlags Flags { get; private set; }
        public Drawable BackgroundDrawable { get; private set; }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
            Flags = (Flags & ~mask) | (flags & mask);
        }

        public void SetBackgroundDrawable(Drawable drawable)
        {
            BackgroundDrawable = drawable;
        }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent)
        {
        }

        public GravityFlags Gravity { get; set; }
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    public class Display : Java.Lang.Object
    {
        private readonly DisplayMetrics _metrics = new DisplayMetrics();

        public void GetMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.Density = _metrics.Density;
            outMetrics.ScaledDensity = _metrics.ScaledDensity;
            outMetrics.WidthPixels = _metrics.WidthPixels;
        }
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            RawX = x;
            RawY = y;
        }

        public MotionEventActions Action { get; }
        public float RawX { get; }
        public float RawY { get; }

        public float GetX()
        {
            return RawX;
        }

        public float GetY()
        {
            return RawY;
        }
    }

    public interface IMenu : Android.Runtime.IJavaObject
    {
        IMenuItem Add(Java.Lang.ICharSequence title);

        IMenuItem Add(int groupId, int itemId, int order, int titleRes);

        IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title);

        void Clear();

        IMenuItem FindItem(int id);
    }

    public static class IMenuExtensions
    {
        public static IMenuItem Add(this IMenu menu, string title)
        {
            return menu.Add(new Java.Lang.String(title));
        }

        public static IMenuItem Add(this IMenu menu, int groupId, int itemId, int order, string title)
        {
            return menu.Add(groupId, itemId, order, new Java.Lang.String(title));
        }
    }

    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }
        bool IsVisible { get; }

        IMenuItem SetIcon(int iconRes);

        IMenuItem SetVisible(bool visible);
    }

    public interface IContextMenu : IMenu
    {
    }

    public interface IContextMenuContextMenuInfo : Android.Runtime.IJavaObject
    {
    }

    /// <summary>A menu: its items in the order added.</summary>
    internal sealed class SimpleMenu : Java.Lang.Object, IContextMenu
    {
        private readonly Context _context;

        public SimpleMenu(Context context)
        {
            _context = context;
        }

        public List<SimpleMenuItem> Items { get; } = new List<SimpleMenuItem>();

        public IMenuItem Add(Java.Lang.ICharSequence title)
        {
            return Add(0, 0, 0, title);
        }

        public IMenuItem Add(int groupId, int itemId, int order, int titleRes)
        {
            return Add(groupId, itemId, order, new Java.Lang.String(_context.GetString(titleRes)));
        }

        public IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title)
        {
            var item = new SimpleMenuItem(itemId, title?.ToString());
            Items.Add(item);
            return item;
        }

        public void Clear()
        {
            Items.Clear();
        }

        public IMenuItem FindItem(int id)
        {
            return Items.Find(item => item.ItemId == id);
        }
    }

    internal sealed class SimpleMenuItem : Java.Lang.Object, IMenuItem
    {
        public SimpleMenuItem(int itemId, string title)
        {
            ItemId = itemId;
            Title = title;
        }

        public int ItemId { get; }
        public string Title { get; }
        public bool IsVisible { get; private set; } = true;
        public int IconRes { get; private set; }

        public IMenuItem SetIcon(int iconRes)
        {
            IconRes = iconRes;
            return this;
        }

        public IMenuItem SetVisible(bool visible)
        {
            IsVisible = visible;
            return this;
        }

        public override string ToString()
        {
            return Title;
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        public void Inflate(int menuRes, IMenu menu)
        {
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6
    }

    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2
    }

    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1
    }

    /// <summary>The soft keyboard: whether it is shown.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool IsShowing { get; private set; }

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            IsShowing = true;
            return true;
        }

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            IsShowing = false;
            return true;
        }
    }
}

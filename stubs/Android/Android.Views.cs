// Stand-in for Android: Android.Views and Android.Views.InputMethods.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;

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
            // Views start with Id 0 in this stub, so FindViewById(0) returns the first view that
            // never got an id; on Android a view's default id is NO_ID (-1), and findViewById(-1)
            // returns null.
            return Id == id ? this : null;
        }

        /// <summary>
        /// Does nothing in this stub, so a minimum size never affects Width or Height; Android
        /// stores the minimum and uses it when measuring.
        /// </summary>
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

        /// <summary>
        /// Always null in this stub; on Android a view attached to a window returns that window's
        /// token.
        /// </summary>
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

        /// <summary>A long press (the host's input): LongClick's handlers run.</summary>
        public bool PerformLongClick()
        {
            var args = new LongClickEventArgs(true);
            LongClick?.Invoke(this, args);
            return LongClick != null && args.Handled;
        }

        public bool RequestFocus()
        {
            return FocusableInTouchMode;
        }

        public void ClearFocus()
        {
        }

        /// <summary>
        /// Does nothing in this stub, and no code here ever calls OnDraw; on Android invalidating
        /// schedules a redraw that calls OnDraw.
        /// </summary>
        public void Invalidate()
        {
        }

        protected virtual void OnDraw(Android.Graphics.Canvas canvas)
        {
        }

        /// <summary>The fragment that registered the view for a context menu.</summary>
        internal AndroidX.Fragment.App.Fragment ContextMenuOwner { get; set; }

        /// <summary>Shows the menu its registering fragment fills in; false when there is none or it stays empty.</summary>
        public bool ShowContextMenu(float x, float y)
        {
            if (ContextMenuOwner == null)
            {
                return false;
            }
            var popup = new ContextMenuPopup(ContextMenuOwner, this);
            if (popup.Menu.Items.Count == 0)
            {
                return false;
            }
            Android.App.Host.ShowDialog(popup);
            return true;
        }

        /// <summary>A touch of the view (the host's input, before a tap's click): Touch's handlers run.</summary>
        internal void DispatchTouch(MotionEventActions action)
        {
            Touch?.Invoke(this, new TouchEventArgs(true, new MotionEvent(action, X, Y)));
        }

        /// <summary>Runs the action; the UI thread's queue comes with the host.</summary>
        /// <summary>Queues the action on the UI thread.</summary>
        public bool Post(Action action)
        {
            Android.App.Host.Post(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Android.App.Host.PostDelayed(action, delayMillis);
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

        /// <summary>
        /// Unlike Android, which throws when the child already has a parent, this stub only
        /// replaces Parent, so the child also stays in its old parent's list.
        /// </summary>
        public void AddView(View child)
        {
            child.Parent = this;
            _children.Add(child);
            ChildViewAdded?.Invoke(this, new ChildViewAddedEventArgs(this, child));
        }

        internal void InsertView(View child, int index)
        {
            child.Parent = this;
            _children.Insert(index, child);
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

    /// <summary>
    /// Builds views from the app's layout XML: each element becomes the stand-in class of its name
    /// (short android.widget names, full androidx and material names, the app's own views), with
    /// android:id, text, visibility, checked and the like; include and merge; Android's
    /// simple_list_item_1 and _2 built in.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly XNamespace _android = "http://schemas.android.com/apk/res/android";
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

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

        /// <summary>With attachToRoot the view is added to root and root is returned, as on Android.</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Build(resource, attachToRoot ? root : null);
            if (view == null)
            {
                return root;
            }
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        /// <summary>The layout's root view; for a merge, its children go into parent and null is returned.</summary>
        private View Build(int resource, ViewGroup parent)
        {
            if (resource == Android.Resource.Layout.SimpleListItem1)
            {
                return new TextView(Context) { Id = Android.Resource.Id.Text1 };
            }
            if (resource == Android.Resource.Layout.SimpleListItem2)
            {
                var twoLine = new LinearLayout(Context) { Orientation = Orientation.Vertical };
                twoLine.AddView(new TextView(Context) { Id = Android.Resource.Id.Text1 });
                twoLine.AddView(new TextView(Context) { Id = Android.Resource.Id.Text2 });
                return twoLine;
            }
            var file = AppResources.File(resource) ?? throw new AppResources.NotFoundException(resource);
            var element = XDocument.Load(file).Root;
            if (element.Name.LocalName == "merge")
            {
                if (parent == null)
                {
                    // Android raises an InflateException with this message; this stub raises
                    // InvalidOperationException.
                    throw new InvalidOperationException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                }
                AddChildren(element, parent);
                return null;
            }
            return Create(element);
        }

        private View Create(XElement element)
        {
            var view = (View)Activator.CreateInstance(ViewType(element), Context);
            Apply(element, view);
            (view as CompoundButton)?.SyncText();
            if (view is ViewGroup group)
            {
                AddChildren(element, group);
            }
            return view;
        }

        private void AddChildren(XElement element, ViewGroup group)
        {
            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName == "include")
                {
                    var included = Build(AppResources.Reference((string)child.Attribute("layout")), group);
                    if (included != null)
                    {
                        var id = AppResources.Reference((string)child.Attribute(_android + "id"));
                        if (id != 0)
                        {
                            included.Id = id;
                        }
                        group.AddView(included);
                    }
                }
                else
                {
                    group.AddView(Create(child));
                }
            }
        }

        private static void Apply(XElement element, View view)
        {
            // Only the android attributes listed below take effect in this stub, and attributes in
            // other namespaces are ignored; Android applies every attribute the view class
            // supports.
            foreach (var attribute in element.Attributes().Where(a => a.Name.Namespace == _android))
            {
                var value = attribute.Value;
                switch (attribute.Name.LocalName)
                {
                    case "id":
                        view.Id = AppResources.Reference(value);
                        break;
                    case "visibility":
                        view.Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
                        break;
                    case "enabled":
                        view.Enabled = value != "false";
                        break;
                    case "text" when view is TextView textView:
                        textView.Text = AppResources.Text(value);
                        break;
                    case "checked" when view is CompoundButton button:
                        button.Checked = value == "true";
                        break;
                    case "textOn" when view is ToggleButton toggle:
                        toggle.TextOn = AppResources.Text(value);
                        break;
                    case "textOff" when view is ToggleButton toggle:
                        toggle.TextOff = AppResources.Text(value);
                        break;
                    case "orientation" when view is LinearLayout linear:
                        linear.Orientation = value == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
                        break;
                    case "max" when view is ProgressBar bar:
                        bar.Max = int.Parse(value);
                        break;
                    case "src" when view is ImageView image:
                        image.SetImageResource(AppResources.Reference(value));
                        break;
                }
            }
            // Every view gets MarginLayoutParams, whatever its parent, and a missing layout_width
            // or layout_height counts as wrap_content; Android asks the parent for its own
            // parameter type and throws when either attribute is missing.
            view.LayoutParameters = new ViewGroup.MarginLayoutParams(Size((string)element.Attribute(_android + "layout_width")), Size((string)element.Attribute(_android + "layout_height")));
        }

        private static int Size(string value)
        {
            switch (value)
            {
                case "match_parent":
                case "fill_parent":
                    return ViewGroup.LayoutParams.MatchParent;
                case null:
                case "wrap_content":
                    return ViewGroup.LayoutParams.WrapContent;
                default:
                    // Keeps only the leading number and drops the unit, so "16dp" gives 16 and
                    // "1.5sp" gives 1; Android converts dp and sp to pixels using the display
                    // density.
                    return (int)float.Parse(Regex.Match(value, @"^[\d.]+").Value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// "TextView" is Android.Widget.TextView, "androidx.recyclerview.widget.RecyclerView" is
        /// AndroidX.RecyclerView.Widget.RecyclerView, "Conductor.FastScroller" the app's own; a name
        /// the stand-in lacks is found by its class name alone.
        /// </summary>
        private static Type ViewType(XElement element)
        {
            var name = element.Name.LocalName;
            lock (_types)
            {
                if (_types.TryGetValue(name, out var known))
                {
                    return known;
                }
                var views = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic)
                    .SelectMany(a =>
                    {
                        try
                        {
                            return a.GetTypes();
                        }
                        catch (Exception)
                        {
                            return Type.EmptyTypes;
                        }
                    })
                    .Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(new[] { typeof(Context) }) != null)
                    .ToList();
                var wanted = name.Contains('.')
                    ? new[] { Regex.Replace(name, @"^com\.", "") }
                    : new[] { "android.widget." + name, "android.views." + name, "android.webkit." + name };
                var type = views.FirstOrDefault(t => wanted.Contains(t.FullName, StringComparer.OrdinalIgnoreCase))
                    ?? views.FirstOrDefault(t => t.Name == name.Substring(name.LastIndexOf('.') + 1))
                    ?? (element.HasElements ? typeof(FrameLayout) : typeof(View));
                _types[name] = type;
                return type;
            }
        }
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();
        /// <summary>
        /// The decor view has no context in this stub, so reading its Resources throws a
        /// NullReferenceException.
        /// </summary>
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
            // Copies only Density, ScaledDensity and WidthPixels, from a DisplayMetrics object
            // that nothing in this class changes; Android fills in all fields from the real
            // display.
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

        /// <summary>
        /// Returns the same value as RawX; on Android getX is relative to the touched view and
        /// getRawX is in screen coordinates.
        /// </summary>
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

    /// <summary>A view's context menu on screen: the fragment that registered the view fills it and is told of the pick.</summary>
    internal sealed class ContextMenuPopup
    {
        private readonly AndroidX.Fragment.App.Fragment _owner;

        public ContextMenuPopup(AndroidX.Fragment.App.Fragment owner, View view)
        {
            _owner = owner;
            Menu = new SimpleMenu(owner.Context);
            owner.OnCreateContextMenu(Menu, view, null);
        }

        public SimpleMenu Menu { get; }

        /// <summary>A tap on the item (the host's input): the menu closes, then the fragment gets the item.</summary>
        public void Click(IMenuItem item)
        {
            Android.App.Host.DismissDialog(this);
            _owner.OnContextItemSelected(item);
        }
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
            var item = new SimpleMenuItem(itemId, title?.ToString()) { Marked = title is Android.Text.SpannableString { HasSpans: true } };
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
        /// <summary>The title carries a span (a colour, ...) that sets it apart.</summary>
        public bool Marked { get; init; }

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

    /// <summary>Fills a menu from the app's menu XML: each item with its id, title and icon, groups flattened.</summary>
    public class MenuInflater : Java.Lang.Object
    {
        private static readonly XNamespace _android = "http://schemas.android.com/apk/res/android";

        public void Inflate(int menuRes, IMenu menu)
        {
            var file = AppResources.File(menuRes) ?? throw new AppResources.NotFoundException(menuRes);
            foreach (var element in XDocument.Load(file).Root.Descendants("item"))
            {
                var title = AppResources.Text((string)element.Attribute(_android + "title"));
                // Every item gets group 0 and order 0, and items inside nested menus are added to
                // this menu as flat entries; Android reads the group and order attributes and
                // builds submenus for nested menus.
                var item = menu.Add(0, AppResources.Reference((string)element.Attribute(_android + "id")), 0, new Java.Lang.String(title));
                var icon = (string)element.Attribute(_android + "icon");
                if (icon != null)
                {
                    item.SetIcon(AppResources.Reference(icon));
                }
                if ((string)element.Attribute(_android + "visible") == "false")
                {
                    item.SetVisible(false);
                }
            }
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

        /// <summary>
        /// Always returns true and marks the keyboard as shown, whatever the view and flags;
        /// Android can return false, for example when the view is not the one the input method is
        /// serving.
        /// </summary>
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

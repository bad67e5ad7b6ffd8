// Stand-in for Android: Android.Widget.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class TextView : View
    {
        private string _text = "";
        private Java.Lang.ICharSequence _formatted;

        public TextView(Context context) : base(context)
        {
        }

        /// <summary>Setting it raises TextChanged, as Android does.</summary>
        public string Text
        {
            get => _text;
            set
            {
                var before = _text.Length;
                _text = value ?? "";
                _formatted = null;
                TextChanged?.Invoke(this, new TextChangedEventArgs(_text, 0, before, _text.Length));
            }
        }

        /// <summary>The text with its spans, as set.</summary>
        public Java.Lang.ICharSequence TextFormatted
        {
            get => _formatted ?? new Java.Lang.String(Text);
            set
            {
                Text = value?.ToString();
                _formatted = value;
            }
        }

        public Color TextColor { get; private set; }
        public GravityFlags Gravity { get; set; }
        public TextUtils.TruncateAt Ellipsize { get; set; }
        public int MaxLines { get; private set; } = int.MaxValue;
        public IMovementMethod MovementMethod { get; set; }
        public Layout Layout => new Layout(_text.Length);
        /// <summary>
        /// These are always 0 here, while Android adds the padding and any compound drawables.
        /// </summary>
        public int TotalPaddingLeft => 0;
        public int TotalPaddingTop => 0;

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>A tap on the text's link N (the host's input): the movement method gets the touch, in the link's middle.</summary>
        internal bool TapLink(int n)
        {
            if (_formatted is not SpannableString text || MovementMethod is not LinkMovementMethod method)
            {
                return false;
            }
            var links = text.GetSpans(0, _text.Length, Java.Lang.Class.FromType(typeof(Android.Text.Style.URLSpan)));
            if (n < 0 || n >= links.Length)
            {
                return false;
            }
            var x = (text.GetSpanStart(links[n]) + text.GetSpanEnd(links[n])) / 2f;
            method.OnTouchEvent(this, text, new MotionEvent(MotionEventActions.Down, x, 0));
            method.OnTouchEvent(this, text, new MotionEvent(MotionEventActions.Up, x, 0));
            return true;
        }

        /// <summary>The keyboard's action key (the host's input): EditorAction's handlers run.</summary>
        internal void PerformEditorAction(ImeAction action)
        {
            EditorAction?.Invoke(this, new EditorActionEventArgs(true, action, null));
        }

        public void SetText(int resId)
        {
            Text = Context.GetString(resId);
        }

        public void SetTextColor(Color color)
        {
            TextColor = color;
        }

        public void SetMaxLines(int maxLines)
        {
            MaxLines = maxLines;
        }

        public void SetSingleLine(bool singleLine)
        {
            MaxLines = singleLine ? 1 : int.MaxValue;
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public abstract class CompoundButton : Button
    {
        private bool _checked;

        protected CompoundButton(Context context) : base(context)
        {
        }

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked != value)
                {
                    _checked = value;
                    SyncText();
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                }
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        internal virtual void SyncText()
        {
        }

        /// <summary>A tap flips the check before the click handlers run.</summary>
        public override bool PerformClick()
        {
            Checked = !Checked;
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }

    public class ToggleButton : CompoundButton
    {
        public ToggleButton(Context context) : base(context)
        {
        }

        /// <summary>
        /// The attribute set and style are ignored here, whereas Android applies them.
        /// </summary>
        public ToggleButton(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context)
        {
        }

        /// <summary>
        /// These start null here, while Android fills them from the theme's defaults; with null,
        /// SyncText keeps the current text.
        /// </summary>
        public string TextOn { get; set; }
        public string TextOff { get; set; }

        /// <summary>The text follows the check: TextOn or TextOff, as Android does.</summary>
        internal override void SyncText()
        {
            Text = (Checked ? TextOn : TextOff) ?? Text;
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public Android.Text.InputTypes InputType { get; set; }
        public Android.Text.IInputFilter[] Filters { get; private set; }

        /// <summary>
        /// The filters are only stored here; Android applies them to typed and set text.
        /// </summary>
        public void SetFilters(Android.Text.IInputFilter[] filters)
        {
            Filters = filters;
        }
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context)
        {
        }

        public IListAdapter Adapter { get; set; }

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        /// <summary>
        /// An empty body: no drop-down is ever shown, and ItemClick is never raised here. Android
        /// closes its suggestion list.
        /// </summary>
        public void DismissDropDown()
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        /// <summary>What the view shows: a resource id, or what Glide loaded into it.</summary>
        public object Source { get; set; }

        public void SetImageResource(int resId)
        {
            Source = resId;
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }

        /// <summary>
        /// Not clamped here, unlike Android, which keeps the progress between 0 and Max.
        /// </summary>
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
    }

    public abstract class AbsSeekBar : ProgressBar
    {
        protected AbsSeekBar(Context context) : base(context)
        {
        }
    }

    public class SeekBar : AbsSeekBar
    {
        public SeekBar(Context context) : base(context)
        {
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;

        /// <summary>The user drags the bar to the progress (the host's input) and lets go.</summary>
        internal void Seek(int progress)
        {
            Progress = Math.Clamp(progress, 0, Max);
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, true));
            StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
            {
                SeekBar = seekBar;
                Progress = progress;
                FromUser = fromUser;
            }

            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }

        public class StopTrackingTouchEventArgs : EventArgs
        {
            public StopTrackingTouchEventArgs(SeekBar seekBar)
            {
                SeekBar = seekBar;
            }

            public SeekBar SeekBar { get; }
        }
    }

    public class RatingBar : AbsSeekBar
    {
        public RatingBar(Context context) : base(context)
        {
        }

        public float Rating { get; set; }

        public event EventHandler<RatingBarChangeEventArgs> RatingBarChange;

        /// <summary>The user sets the rating (the host's input).</summary>
        internal void Rate(float rating)
        {
            Rating = rating;
            RatingBarChange?.Invoke(this, new RatingBarChangeEventArgs(this, rating, true));
        }

        public class RatingBarChangeEventArgs : EventArgs
        {
            public RatingBarChangeEventArgs(RatingBar ratingBar, float rating, bool fromUser)
            {
                RatingBar = ratingBar;
                Rating = rating;
                FromUser = fromUser;
            }

            public RatingBar RatingBar { get; }
            public float Rating { get; }
            public bool FromUser { get; }
        }
    }

    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public class LinearLayout : ViewGroup
    {
        public Orientation Orientation { get; set; }

        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context)
        {
        }
    }

    /// <summary>The list an alert dialog shows its adapter's rows in.</summary>
    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context)
        {
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        /// <summary>A long press on the item at that position (the host's input).</summary>
        internal void PerformItemLongClick(int position) => ItemLongClick?.Invoke(this, new ItemLongClickEventArgs(true, this, null, position, position));

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id)
            {
                Handled = handled;
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public bool Handled { get; set; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public interface IListAdapter : Android.Runtime.IJavaObject
    {
        int Count { get; }

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public event EventHandler DataSetChanged;

        public void NotifyDataSetChanged()
        {
            DataSetChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A list of items shown one a row, each as its text.</summary>
    public class ArrayAdapter : BaseAdapter
    {
        private readonly List<object> _items = new List<object>();

        public ArrayAdapter(Context context, int resource, System.Collections.IList objects)
        {
            Context = context;
            foreach (var item in objects)
            {
                _items.Add(item);
            }
        }

        public Context Context { get; }
        public override int Count => _items.Count;

        /// <summary>
        /// The resource layout is ignored and a new TextView is built for each row, while Android
        /// inflates that resource.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return new TextView(Context) { Id = Android.Resource.Id.Text1, Text = _items[position]?.ToString() };
        }
    }

    /// <summary>A list of items of T shown one a row; GetView is the app's.</summary>
    public class ArrayAdapter<T> : BaseAdapter
    {
        private readonly List<T> _items = new List<T>();

        public ArrayAdapter(Context context, int resource)
        {
            Context = context;
        }

        public Context Context { get; }
        public override int Count => _items.Count;

        public T GetItem(int position)
        {
            return _items[position];
        }

        /// <summary>
        /// Add, AddAll, Insert and Remove here never call NotifyDataSetChanged, while Android's
        /// ArrayAdapter notifies by default after each change.
        /// </summary>
        public void Add(T item)
        {
            _items.Add(item);
        }

        public void AddAll(ICollection<T> collection)
        {
            _items.AddRange(collection);
        }

        public void Insert(T item, int index)
        {
            _items.Insert(index, item);
        }

        public void Remove(T item)
        {
            _items.Remove(item);
        }

        /// <summary>
        /// A recycled convertView is returned as it is, without the item's text, while Android's
        /// ArrayAdapter sets the text on it.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return convertView ?? new TextView(Context) { Id = Android.Resource.Id.Text1, Text = _items[position]?.ToString() };
        }
    }

    public class PopupMenu : Java.Lang.Object
    {
        public PopupMenu(Context context, View anchor)
        {
            Anchor = anchor;
            Menu = new SimpleMenu(context);
        }

        public View Anchor { get; }
        public IMenu Menu { get; }
        public bool IsShowing { get; private set; }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public event EventHandler<DismissEventArgs> DismissEvent;

        public void Show()
        {
            IsShowing = true;
            Android.App.Host.ShowDialog(this);
        }

        public void Dismiss()
        {
            if (IsShowing)
            {
                IsShowing = false;
                Android.App.Host.DismissDialog(this);
                DismissEvent?.Invoke(this, new DismissEventArgs(this));
            }
        }

        /// <summary>A tap on the item (the host's input): the click handler runs, then the menu closes.</summary>
        public void Click(IMenuItem item)
        {
            MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item));
            Dismiss();
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }

        public class DismissEventArgs : EventArgs
        {
            public DismissEventArgs(PopupMenu menu)
            {
                Menu = menu;
            }

            public PopupMenu Menu { get; }
        }
    }
}

// Stand-in for AndroidX AppCompat (AndroidX.AppCompat.App, AndroidX.AppCompat.Widget).
using System;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.App
{
    /// <summary>
    /// Imitates AppCompat's activity, action bar, toolbar and alert dialog. The dialog only records
    /// what its Builder set, and Press, PressItem and ButtonText let the host act on it, running
    /// the handler before the dialog closes.
    /// </summary>
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        /// <summary>
        /// Null until SetSupportActionBar is called here, whereas AppCompat also gives an action
        /// bar when the activity's theme has one.
        /// </summary>
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            SupportActionBar = new ActionBar(toolbar);
        }
    }

    public class ActionBar : Java.Lang.Object
    {
        internal ActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            Toolbar = toolbar;
        }

        public AndroidX.AppCompat.Widget.Toolbar Toolbar { get; }
        /// <summary>
        /// The title is only stored here and the toolbar does not show it, whereas AppCompat's
        /// action bar sets the toolbar's title.
        /// </summary>
        public string Title { get; set; }
        public bool DisplayHomeAsUpEnabled { get; private set; }
        public bool HomeButtonEnabled { get; private set; }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
            DisplayHomeAsUpEnabled = showHomeAsUp;
        }

        public void SetHomeButtonEnabled(bool enabled)
        {
            HomeButtonEnabled = enabled;
        }
    }

    public class AppCompatDialog : Android.App.Dialog
    {
        public AppCompatDialog(Context context) : base(context)
        {
        }
    }

    /// <summary>A dialog built by its Builder: what it shows and the handlers of its buttons and items.</summary>
    public class AlertDialog : AppCompatDialog
    {
        private readonly Builder _builder;
        private readonly System.Collections.Generic.Dictionary<int, Button> _buttons = new System.Collections.Generic.Dictionary<int, Button>();

        private AlertDialog(Builder builder) : base(builder.Context)
        {
            _builder = builder;
            SetCancelable(builder.Cancelable);
        }

        public string Title => _builder.Title;
        public string Message => _builder.Message;
        public View View => _builder.View;
        public string[] Items => _builder.Items;
        public IListAdapter Adapter => _builder.Adapter;
        private ListView _listView;
        /// <summary>
        /// A new, empty list is made here that holds neither Items nor Adapter, whereas AppCompat's
        /// dialog returns the list that shows them.
        /// </summary>
        public ListView ListView => _listView ??= new ListView(Context);

        /// <summary>The text of the button of that kind, or null when the dialog has none.</summary>
        public string ButtonText(DialogButtonType which)
        {
            return _builder.Buttons.TryGetValue(which, out var action) ? action.Text : null;
        }

        /// <summary>A press of the button (the host's input): its handler runs, then the dialog closes. A disabled button does nothing.</summary>
        public bool Press(DialogButtonType which)
        {
            if (!_builder.Buttons.TryGetValue(which, out var action) || _buttons.TryGetValue((int)which, out var button) && !button.Enabled)
            {
                return false;
            }
            action.Handler?.Invoke(this, new DialogClickEventArgs((int)which));
            Dismiss();
            return true;
        }

        /// <summary>A tap on the item at that position: the item handler runs, then the dialog closes.</summary>
        public bool PressItem(int position)
        {
            var count = Items?.Length ?? Adapter?.Count ?? 0;
            if (position < 0 || position >= count)
            {
                return false;
            }
            _builder.ItemHandler?.Invoke(this, new DialogClickEventArgs(position));
            Dismiss();
            return true;
        }

        /// <summary>The button, once the dialog is shown.</summary>
        public Button GetButton(int whichButton)
        {
            // A button the builder did not set gives null here, whereas AppCompat's shown dialog
            // returns that button, hidden.
            if (!IsShowing || !_builder.Buttons.TryGetValue((DialogButtonType)whichButton, out var action))
            {
                return null;
            }
            if (!_buttons.TryGetValue(whichButton, out var button))
            {
                button = new Button(Context) { Text = action.Text };
                _buttons[whichButton] = button;
            }
            return button;
        }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context)
            {
                Context = context;
            }

            public Context Context { get; }
            internal string Title { get; private set; }
            internal string Message { get; private set; }
            internal View View { get; private set; }
            internal bool Cancelable { get; private set; } = true;
            internal string[] Items { get; private set; }
            internal IListAdapter Adapter { get; private set; }
            internal EventHandler<DialogClickEventArgs> ItemHandler { get; private set; }
            internal System.Collections.Generic.Dictionary<DialogButtonType, (string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons { get; } =
                new System.Collections.Generic.Dictionary<DialogButtonType, (string, EventHandler<DialogClickEventArgs>)>();

            public Builder SetTitle(int titleId)
            {
                return SetTitle(Context.GetString(titleId));
            }

            public Builder SetTitle(string title)
            {
                Title = title;
                return this;
            }

            public Builder SetMessage(int messageId)
            {
                return SetMessage(Context.GetString(messageId));
            }

            public Builder SetMessage(string message)
            {
                Message = message;
                return this;
            }

            public Builder SetView(View view)
            {
                View = view;
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                Cancelable = cancelable;
                return this;
            }

            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                return SetPositiveButton(Context.GetString(textId), handler);
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                Buttons[DialogButtonType.Positive] = (text, handler);
                return this;
            }

            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                return SetNegativeButton(Context.GetString(textId), handler);
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                Buttons[DialogButtonType.Negative] = (text, handler);
                return this;
            }

            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                Buttons[DialogButtonType.Neutral] = (Context.GetString(textId), handler);
                return this;
            }

            public Builder SetItems(int itemsId, EventHandler<DialogClickEventArgs> handler)
            {
                return SetItems(Context.Resources.GetStringArray(itemsId), handler);
            }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                Items = items;
                ItemHandler = handler;
                return this;
            }

            public Builder SetAdapter(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler)
            {
                Adapter = adapter;
                ItemHandler = handler;
                return this;
            }

            public AlertDialog Create()
            {
                return new AlertDialog(this);
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }
    }

    /// <summary>AndroidX's popup menu: the same as the platform's here.</summary>
    public class PopupMenu : Android.Widget.PopupMenu
    {
        public PopupMenu(Context context, View anchor) : base(context, anchor)
        {
        }
    }
}

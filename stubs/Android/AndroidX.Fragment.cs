// Stand-in for AndroidX Fragment (AndroidX.Fragment.App).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace AndroidX.Fragment.App
{
    /// <summary>An activity with fragments: its manager follows the activity's lifecycle.</summary>
    public class FragmentActivity : Android.App.Activity
    {
        /// <summary>
        /// Runs fragments in step with their activity. The activity's lifecycle states go to its
        /// manager, which moves each added fragment one state at a time through its callbacks.
        /// Transactions queue at Commit and run on the next posted turn or state step, and each
        /// back stack entry records what a transaction did so that a pop can undo it. Unlike
        /// AndroidX, no state is saved or restored here, and some callbacks are never called.
        /// </summary>
        private FragmentManager _supportFragmentManager;

        public FragmentManager SupportFragmentManager => _supportFragmentManager ??= new FragmentManager(this, null);

        /// <summary>Back pops the fragments' back stack first; with none left it finishes the activity.</summary>
        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate())
            {
                base.OnBackPressed();
            }
        }

        internal override void DispatchState(Android.App.ActivityState state)
        {
            switch (state)
            {
                case Android.App.ActivityState.Created:
                    SupportFragmentManager.DispatchState(FragmentState.Created);
                    break;
                case Android.App.ActivityState.Started:
                case Android.App.ActivityState.Paused:
                    SupportFragmentManager.DispatchState(FragmentState.Started);
                    break;
                case Android.App.ActivityState.Resumed:
                    SupportFragmentManager.DispatchState(FragmentState.Resumed);
                    break;
                case Android.App.ActivityState.Stopped:
                    SupportFragmentManager.DispatchState(FragmentState.ViewCreated);
                    break;
                case Android.App.ActivityState.Destroyed:
                    SupportFragmentManager.DispatchState(FragmentState.Initializing);
                    break;
            }
        }
    }

    /// <summary>How far a fragment has come: Android's order, each step including those below.</summary>
    internal enum FragmentState
    {
        Initializing = 0,
        Created = 1,
        ViewCreated = 2,
        Started = 3,
        Resumed = 4
    }

    public class Fragment : Java.Lang.Object
    {
        private FragmentManager _childFragmentManager;

        public FragmentActivity Activity => ParentFragmentManager?.Activity;
        public Context Context => Activity;
        public Resources Resources => Context.Resources;
        public FragmentManager ParentFragmentManager { get; internal set; }
        public FragmentManager ChildFragmentManager => _childFragmentManager ??= new FragmentManager(null, this);
        public Bundle Arguments { get; set; }
        public View View { get; internal set; }
        public bool HasOptionsMenu { get; set; }
        public int ContainerId { get; internal set; }
        public bool IsAdded => ParentFragmentManager != null && !IsRemoving;
        public bool IsHidden { get; internal set; }
        public bool IsVisible => IsAdded && !IsHidden && View != null && View.Visibility == ViewStates.Visible;
        public bool IsStateSaved { get; internal set; }
        internal string Tag { get; set; }

        internal FragmentState State { get; set; }
        internal bool IsRemoving { get; set; }
        internal bool KeptOnBackStack { get; set; }

        /// <summary>Hidden or shown since the last move: OnHiddenChanged is due once the fragment has moved.</summary>
        internal bool HiddenChanged { get; set; }

        public string GetString(int resId)
        {
            return Context.GetString(resId);
        }

        public string GetString(int resId, params Java.Lang.Object[] formatArgs)
        {
            return Context.GetString(resId, formatArgs);
        }

        public Java.Lang.ICharSequence GetTextFormatted(int resId)
        {
            return Resources.GetTextFormatted(resId);
        }

        public void StartActivity(Intent intent)
        {
            Context.StartActivity(intent);
        }

        /// <summary>The result comes back to this fragment's OnActivityResult.</summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Android.App.Host.StartActivity(Activity, intent, requestCode, this);
        }

        public void RegisterForContextMenu(View view)
        {
            view.ContextMenuOwner = this;
        }

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnHiddenChanged(bool hidden)
        {
        }

        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
        }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
        }

        public virtual bool OnContextItemSelected(IMenuItem item)
        {
            return false;
        }

        /// <summary>The view goes into its container; a dialog fragment's into a dialog, in its override.</summary>
        internal virtual void AttachView(ViewGroup container)
        {
            container?.AddView(View);
        }

        internal virtual void DetachView()
        {
            (View?.Parent as ViewGroup)?.RemoveView(View);
        }

        /// <summary>Moves the fragment up or down to the state, one step at a time, its children following it.</summary>
        internal void MoveToState(FragmentState target)
        {
            // Going up, the step from ViewCreated to Started calls nothing here, whereas AndroidX
            // calls OnStart. OnCreate and OnCreateView always get a null bundle here, whereas
            // AndroidX passes the saved state of a restored fragment.
            while (State < target)
            {
                switch (State)
                {
                    case FragmentState.Initializing:
                        OnAttach(Context);
                        OnCreate(null);
                        break;
                    case FragmentState.Created:
                        var container = ParentFragmentManager.FindContainer(ContainerId);
                        View = OnCreateView(new LayoutInflater(Context), container, null);
                        if (View != null)
                        {
                            if (IsHidden)
                            {
                                View.Visibility = ViewStates.Gone;
                            }
                            AttachView(container);
                            OnViewCreated(View, null);
                        }
                        break;
                    case FragmentState.Started:
                        OnResume();
                        break;
                }
                State++;
                _childFragmentManager?.DispatchState(State);
            }
            while (State > target)
            {
                _childFragmentManager?.DispatchState(State - 1);
                switch (State)
                {
                    case FragmentState.Resumed:
                        OnPause();
                        break;
                    case FragmentState.Started:
                        OnStop();
                        break;
                    case FragmentState.ViewCreated:
                        OnDestroyView();
                        DetachView();
                        View = null;
                        break;
                    // Going down from Created, only OnDestroy runs here, whereas AndroidX also
                    // calls OnDetach afterwards.
                    case FragmentState.Created:
                        OnDestroy();
                        // Made again, it starts with no children, as on Android.
                        _childFragmentManager = null;
                        break;
                }
                State--;
            }
            if (HiddenChanged && State >= FragmentState.Created)
            {
                HiddenChanged = false;
                OnHiddenChanged(IsHidden);
            }
        }
    }

    /// <summary>
    /// A fragment shown as a dialog: the host gets the fragment itself and shows its view until it
    /// is dismissed; it is in no container.
    /// </summary>
    public class DialogFragment : Fragment
    {
        public void Show(FragmentTransaction transaction, string tag)
        {
            transaction.Add(0, this, tag).Commit();
        }

        public void Dismiss()
        {
            if (IsAdded)
            {
                ParentFragmentManager.BeginTransaction().Remove(this).Commit();
            }
        }

        public void DismissAllowingStateLoss()
        {
            Dismiss();
        }

        internal override void AttachView(ViewGroup container)
        {
            Android.App.Host.ShowDialog(this);
        }

        internal override void DetachView()
        {
            Android.App.Host.DismissDialog(this);
        }
    }

    /// <summary>
    /// The fragments added to an activity (or a fragment: its child manager) and its back stack.
    /// Its fragments follow its state, which follows the activity's lifecycle (or the parent
    /// fragment's); a transaction runs at Commit.
    /// </summary>
    public class FragmentManager : Java.Lang.Object
    {
        private readonly FragmentActivity _activity;
        private readonly Fragment _parent;
        private readonly List<Fragment> _fragments = new List<Fragment>();
        private readonly List<List<(Op Op, Fragment Fragment)>> _backStack = new List<List<(Op, Fragment)>>();
        private readonly List<Action> _pending = new List<Action>();
        private FragmentState _state;

        internal FragmentManager(FragmentActivity activity, Fragment parent)
        {
            _activity = activity;
            _parent = parent;
            // A fragment's child manager, made when first asked for, is at once at the fragment's state.
            _state = parent?.State ?? FragmentState.Initializing;
        }

        internal enum Op
        {
            Add,
            Replace,
            Remove,
            Hide,
            Show
        }

        internal FragmentActivity Activity => _activity ?? _parent?.Activity;

        public IList<Fragment> Fragments => _fragments.AsReadOnly();
        public int BackStackEntryCount => _backStack.Count;

        public event EventHandler BackStackChanged;

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        public Fragment FindFragmentById(int id)
        {
            return _fragments.FindLast(fragment => fragment.ContainerId == id);
        }

        /// <summary>The activity calls it after each step of its lifecycle, a fragment for its child manager.</summary>
        internal void DispatchState(FragmentState state)
        {
            _state = state;
            foreach (var fragment in _fragments.ToArray())
            {
                fragment.MoveToState(state);
            }
            if (state == FragmentState.Initializing)
            {
                // Those kept on the back stack go with the manager.
                foreach (var fragment in _backStack.SelectMany(entry => entry).Select(o => o.Fragment).Where(f => f.IsRemoving).Distinct().ToList())
                {
                    fragment.MoveToState(state);
                }
            }
            // On Android the step to Created comes before the activity's (or fragment's) own
            // OnCreate, so what it commits there runs from the next step on, with views.
            if (state != FragmentState.Created)
            {
                ExecutePendingActions();
            }
        }

        /// <summary>Commits and PopBackStack wait for the UI thread's next turn, or the manager's next step, as on Android.</summary>
        private void Enqueue(Action action)
        {
            lock (_pending)
            {
                _pending.Add(action);
                if (_pending.Count == 1)
                {
                    Android.App.Host.Post(ExecutePendingActions);
                }
            }
        }

        /// <summary>Runs the commits and pops still waiting for the UI thread's next turn, at once.</summary>
        public bool ExecutePendingTransactions()
        {
            // This always returns true here, whereas AndroidX returns whether any pending
            // transaction actually ran.
            ExecutePendingActions();
            return true;
        }

        private void ExecutePendingActions()
        {
            while (true)
            {
                Action action;
                lock (_pending)
                {
                    if (_pending.Count == 0)
                    {
                        return;
                    }
                    action = _pending[0];
                    _pending.RemoveAt(0);
                }
                action();
            }
        }

        internal ViewGroup FindContainer(int id)
        {
            if (id == 0)
            {
                return null;
            }
            var root = _parent != null ? _parent.View : Activity.FindViewById<View>(id);
            var container = _parent != null ? root?.FindViewById<ViewGroup>(id) : root as ViewGroup;
            return container ?? throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + id.ToString("x") + " for fragment");
        }

        public void PopBackStack()
        {
            Enqueue(() => PopBackStackImmediate());
        }

        /// <summary>Undoes the last transaction put on the back stack.</summary>
        public bool PopBackStackImmediate()
        {
            if (_backStack.Count == 0)
            {
                return false;
            }
            var ops = _backStack[_backStack.Count - 1];
            _backStack.RemoveAt(_backStack.Count - 1);
            for (var i = ops.Count - 1; i >= 0; i--)
            {
                var (op, fragment) = ops[i];
                switch (op)
                {
                    case Op.Add:
                        Detach(fragment, false);
                        break;
                    case Op.Remove:
                        Attach(fragment.ContainerId, fragment, fragment.Tag);
                        break;
                    case Op.Hide:
                        SetHidden(fragment, false);
                        break;
                    case Op.Show:
                        SetHidden(fragment, true);
                        break;
                }
            }
            MoveAll(ops.Select(o => o.Fragment));
            BackStackChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>With a null name and Inclusive, pops the whole back stack.</summary>
        public bool PopBackStackImmediate(string name, int flags)
        {
            // The name and flags are ignored here and every entry is popped. AndroidX pops only
            // the top entry when given a null name and no flags, and when given a name pops back
            // to that entry.
            var popped = false;
            while (PopBackStackImmediate())
            {
                popped = true;
            }
            return popped;
        }

        internal void Commit(List<(Op Op, int ContainerId, Fragment Fragment, string Tag)> ops, bool addToBackStack)
        {
            Enqueue(() => Execute(ops, addToBackStack));
        }

        private void Execute(List<(Op Op, int ContainerId, Fragment Fragment, string Tag)> ops, bool addToBackStack)
        {
            var done = new List<(Op, Fragment)>();
            foreach (var (op, containerId, fragment, tag) in ops)
            {
                switch (op)
                {
                    case Op.Replace:
                        foreach (var old in _fragments.FindAll(f => f.ContainerId == containerId))
                        {
                            Detach(old, addToBackStack);
                            done.Add((Op.Remove, old));
                        }
                        Attach(containerId, fragment, tag);
                        done.Add((Op.Add, fragment));
                        break;
                    case Op.Add:
                        Attach(containerId, fragment, tag);
                        done.Add((Op.Add, fragment));
                        break;
                    case Op.Remove:
                        Detach(fragment, addToBackStack);
                        done.Add((Op.Remove, fragment));
                        break;
                    case Op.Hide:
                        SetHidden(fragment, true);
                        done.Add((Op.Hide, fragment));
                        break;
                    case Op.Show:
                        SetHidden(fragment, false);
                        done.Add((Op.Show, fragment));
                        break;
                }
            }
            MoveAll(done.Select(o => o.Item2));
            if (addToBackStack)
            {
                _backStack.Add(done);
                BackStackChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The fragments a transaction touched go to the manager's state, a removed one below it.</summary>
        private void MoveAll(IEnumerable<Fragment> fragments)
        {
            foreach (var fragment in fragments.Distinct().ToList())
            {
                if (_fragments.Contains(fragment))
                {
                    fragment.MoveToState(_state);
                }
                else if (fragment.IsRemoving)
                {
                    fragment.MoveToState(fragment.KeptOnBackStack ? FragmentState.Created : FragmentState.Initializing);
                    if (!fragment.KeptOnBackStack)
                    {
                        fragment.ParentFragmentManager = null;
                    }
                }
            }
        }

        private void Attach(int containerId, Fragment fragment, string tag)
        {
            fragment.ContainerId = containerId;
            fragment.Tag = tag;
            fragment.ParentFragmentManager = this;
            fragment.IsRemoving = false;
            _fragments.Add(fragment);
        }

        /// <summary>A fragment removed on the back stack keeps its state without its view, to come back on a pop.</summary>
        private void Detach(Fragment fragment, bool keep)
        {
            if (_fragments.Remove(fragment))
            {
                fragment.IsRemoving = true;
                fragment.KeptOnBackStack = keep;
            }
        }

        private static void SetHidden(Fragment fragment, bool hidden)
        {
            if (fragment.IsHidden == hidden)
            {
                return;
            }
            fragment.IsHidden = hidden;
            fragment.HiddenChanged = !fragment.HiddenChanged;
            if (fragment.View != null)
            {
                fragment.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
                if (!hidden)
                {
                    LayOutLists(fragment.View);
                }
            }
        }

        /// <summary>A view shown again is laid out again: its lists bind their adapter's items anew, as they are now.</summary>
        private static void LayOutLists(View view)
        {
            if (view is AndroidX.RecyclerView.Widget.RecyclerView list)
            {
                list.RequestLayout();
            }
            if (view is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    LayOutLists(group.GetChildAt(i));
                }
            }
        }
    }

    /// <summary>Records its operations; Commit applies them to its manager.</summary>
    public class FragmentTransaction : Java.Lang.Object
    {
        public const int TransitFragmentOpen = 4097;

        private readonly FragmentManager _manager;
        private readonly List<(FragmentManager.Op, int, Fragment, string)> _ops = new List<(FragmentManager.Op, int, Fragment, string)>();
        private bool _addToBackStack;

        internal FragmentTransaction(FragmentManager manager)
        {
            _manager = manager;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment)
        {
            return Add(containerViewId, fragment, null);
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            _ops.Add((FragmentManager.Op.Add, containerViewId, fragment, tag));
            return this;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            _ops.Add((FragmentManager.Op.Replace, containerViewId, fragment, null));
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            _ops.Add((FragmentManager.Op.Remove, 0, fragment, null));
            return this;
        }

        public FragmentTransaction Hide(Fragment fragment)
        {
            _ops.Add((FragmentManager.Op.Hide, 0, fragment, null));
            return this;
        }

        public FragmentTransaction Show(Fragment fragment)
        {
            _ops.Add((FragmentManager.Op.Show, 0, fragment, null));
            return this;
        }

        public FragmentTransaction AddToBackStack(string name)
        {
            _addToBackStack = true;
            return this;
        }

        public FragmentTransaction SetTransition(int transit)
        {
            // The transit is ignored here and no transition animation runs, unlike AndroidX.
            return this;
        }

        public int Commit()
        {
            _manager.Commit(_ops, _addToBackStack);
            // This always returns 0 here, whereas AndroidX returns the back stack entry's
            // identifier when AddToBackStack was called and a negative number otherwise.
            return 0;
        }

        public int CommitAllowingStateLoss()
        {
            return Commit();
        }
    }

    /// <summary>Pages that are fragments: added to the manager in the pager's view, taken out when the pager drops the adapter.</summary>
    public abstract class FragmentStatePagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        private readonly FragmentManager _manager;
        private readonly List<Fragment> _pages = new List<Fragment>();

        protected FragmentStatePagerAdapter(FragmentManager fm)
        {
            _manager = fm;
        }

        public abstract Fragment GetItem(int position);

        internal override View PageView(int position)
        {
            return position < _pages.Count ? _pages[position].View : null;
        }

        internal override void Instantiate(AndroidX.ViewPager.Widget.ViewPager pager)
        {
            // Every page's fragment is created and added at once here. AndroidX's adapter makes a
            // page's fragment only when the pager instantiates that position, and removes it,
            // saving its state, when the page leaves the offscreen range.
            var transaction = _manager.BeginTransaction();
            for (var i = 0; i < Count; i++)
            {
                var fragment = GetItem(i);
                _pages.Add(fragment);
                transaction.Add(pager.Id, fragment);
            }
            transaction.CommitAllowingStateLoss();
        }

        internal override void Destroy(AndroidX.ViewPager.Widget.ViewPager pager)
        {
            var transaction = _manager.BeginTransaction();
            foreach (var fragment in _pages)
            {
                transaction.Remove(fragment);
            }
            _pages.Clear();
            transaction.CommitAllowingStateLoss();
        }
    }
}

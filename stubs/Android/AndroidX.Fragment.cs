// Stand-in for AndroidX Fragment (AndroidX.Fragment.App).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Android.App.Activity
    {
        private FragmentManager _supportFragmentManager;

        public FragmentManager SupportFragmentManager => _supportFragmentManager ??= new FragmentManager(this);
    }

    public class Fragment : Java.Lang.Object
    {
        private FragmentManager _childFragmentManager;

        public FragmentActivity Activity => ParentFragmentManager?.Activity;
        public Context Context => Activity;
        public Resources Resources => Context.Resources;
        public FragmentManager ParentFragmentManager { get; internal set; }
        public FragmentManager ChildFragmentManager => _childFragmentManager ??= new FragmentManager(Activity);
        public Bundle Arguments { get; set; }
        public View View { get; internal set; }
        public bool HasOptionsMenu { get; set; }
        public int ContainerId { get; internal set; }
        public bool IsAdded => ParentFragmentManager != null;
        public bool IsHidden { get; internal set; }
        public bool IsVisible => IsAdded && !IsHidden;
        public bool IsStateSaved { get; internal set; }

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

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Context.StartActivity(intent);
        }

        public void RegisterForContextMenu(View view)
        {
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
    }

    public class DialogFragment : Fragment
    {
        public void Show(FragmentTransaction transaction, string tag)
        {
            transaction.Add(0, this, tag).Commit();
        }

        public void Dismiss()
        {
            ParentFragmentManager?.BeginTransaction().Remove(this).Commit();
        }

        public void DismissAllowingStateLoss()
        {
            Dismiss();
        }
    }

    /// <summary>The fragments added to an activity or a fragment, and its back stack.</summary>
    public class FragmentManager : Java.Lang.Object
    {
        private readonly List<Fragment> _fragments = new List<Fragment>();
        private readonly Stack<List<(Op Op, Fragment Fragment)>> _backStack = new Stack<List<(Op, Fragment)>>();

        internal FragmentManager(FragmentActivity activity)
        {
            Activity = activity;
        }

        internal enum Op
        {
            Add,
            Replace,
            Remove,
            Hide,
            Show
        }

        internal FragmentActivity Activity { get; }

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

        public void PopBackStack()
        {
            PopBackStackImmediate();
        }

        /// <summary>Undoes the last transaction put on the back stack.</summary>
        public bool PopBackStackImmediate()
        {
            if (_backStack.Count == 0)
            {
                return false;
            }
            var ops = _backStack.Pop();
            for (var i = ops.Count - 1; i >= 0; i--)
            {
                var (op, fragment) = ops[i];
                if (op == Op.Add)
                {
                    Detach(fragment);
                }
                else if (op == Op.Remove)
                {
                    Attach(fragment.ContainerId, fragment);
                }
                else
                {
                    fragment.IsHidden = op == Op.Show;
                }
            }
            BackStackChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>With a null name and Inclusive, pops the whole back stack.</summary>
        public bool PopBackStackImmediate(string name, int flags)
        {
            var popped = false;
            while (PopBackStackImmediate())
            {
                popped = true;
            }
            return popped;
        }

        internal void Commit(List<(Op Op, int ContainerId, Fragment Fragment)> ops, bool addToBackStack)
        {
            var done = new List<(Op, Fragment)>();
            foreach (var (op, containerId, fragment) in ops)
            {
                switch (op)
                {
                    case Op.Replace:
                        foreach (var old in _fragments.FindAll(f => f.ContainerId == containerId))
                        {
                            Detach(old);
                            done.Add((Op.Remove, old));
                        }
                        Attach(containerId, fragment);
                        done.Add((Op.Add, fragment));
                        break;
                    case Op.Add:
                        Attach(containerId, fragment);
                        done.Add((Op.Add, fragment));
                        break;
                    case Op.Remove:
                        Detach(fragment);
                        done.Add((Op.Remove, fragment));
                        break;
                    case Op.Hide:
                        fragment.IsHidden = true;
                        done.Add((Op.Hide, fragment));
                        break;
                    case Op.Show:
                        fragment.IsHidden = false;
                        done.Add((Op.Show, fragment));
                        break;
                }
            }
            if (addToBackStack)
            {
                _backStack.Push(done);
                BackStackChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void Attach(int containerId, Fragment fragment)
        {
            fragment.ContainerId = containerId;
            fragment.ParentFragmentManager = this;
            _fragments.Add(fragment);
        }

        private void Detach(Fragment fragment)
        {
            _fragments.Remove(fragment);
            fragment.ParentFragmentManager = null;
        }
    }

    /// <summary>Records its operations; Commit applies them to its manager.</summary>
    public class FragmentTransaction : Java.Lang.Object
    {
        public const int TransitFragmentOpen = 4097;

        private readonly FragmentManager _manager;
        private readonly List<(FragmentManager.Op, int, Fragment)> _ops = new List<(FragmentManager.Op, int, Fragment)>();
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
            _ops.Add((FragmentManager.Op.Add, containerViewId, fragment));
            return this;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            _ops.Add((FragmentManager.Op.Replace, containerViewId, fragment));
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            _ops.Add((FragmentManager.Op.Remove, 0, fragment));
            return this;
        }

        public FragmentTransaction Hide(Fragment fragment)
        {
            _ops.Add((FragmentManager.Op.Hide, 0, fragment));
            return this;
        }

        public FragmentTransaction Show(Fragment fragment)
        {
            _ops.Add((FragmentManager.Op.Show, 0, fragment));
            return this;
        }

        public FragmentTransaction AddToBackStack(string name)
        {
            _addToBackStack = true;
            return this;
        }

        public FragmentTransaction SetTransition(int transit)
        {
            return this;
        }

        public int Commit()
        {
            _manager.Commit(_ops, _addToBackStack);
            return 0;
        }

        public int CommitAllowingStateLoss()
        {
            return Commit();
        }
    }

    public abstract class FragmentStatePagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        protected FragmentStatePagerAdapter(FragmentManager fm)
        {
        }

        public abstract Fragment GetItem(int position);
    }
}

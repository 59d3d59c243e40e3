// Stands in for Android.Support.V4.App.FragmentManager and FragmentTransaction of the Xamarin Android
// support library (android.support.v4.app): the fragments of one activity. A committed transaction runs
// on the UI loop (or at once, with ExecutePendingTransactions); the manager moves each added fragment to
// its activity's state, creating its view in the container the transaction named, and takes a removed or
// detached one back down.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.App
{
    [Register("android/support/v4/app/FragmentManager", DoNotGenerateAcw = true)]
    public class FragmentManager : Java.Lang.Object
    {
        readonly List<Fragment> active = new List<Fragment>();
        readonly List<FragmentTransaction> pending = new List<FragmentTransaction>();
        bool executionPosted;
        bool executing;

        internal FragmentManager(FragmentActivity host)
        {
            Host = host;
        }

        internal FragmentActivity Host { get; }

        /// <summary>
        /// The state the activity has taken its fragments to.
        /// </summary>
        internal FragmentState CurrentState { get; private set; }

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        /// <summary>
        /// Runs the committed transactions now; true when there were any.
        /// </summary>
        public bool ExecutePendingTransactions()
        {
            if (executing)
            {
                throw new Java.Lang.IllegalStateException("FragmentManager is already executing transactions");
            }
            bool didSomething = false;
            executing = true;
            try
            {
                while (pending.Count > 0)
                {
                    FragmentTransaction transaction = pending[0];
                    pending.RemoveAt(0);
                    transaction.Run();
                    didSomething = true;
                }
            }
            finally
            {
                executing = false;
            }
            return didSomething;
        }

        public Fragment FindFragmentByTag(string tag)
        {
            if (tag == null)
            {
                return null;
            }
            return active.LastOrDefault(f => f.Added && f.Tag == tag) ?? active.LastOrDefault(f => f.Tag == tag);
        }

        /// <summary>
        /// Keeps a reference to an active fragment in a bundle, for GetFragment.
        /// </summary>
        public void PutFragment(Bundle bundle, string key, Fragment fragment)
        {
            if (fragment.Index < 0 || fragment.Manager != this)
            {
                throw new Java.Lang.IllegalStateException("Fragment " + fragment + " is not currently in the FragmentManager");
            }
            bundle.PutInt(key, fragment.Index);
        }

        /// <summary>
        /// The fragment PutFragment kept under the key, or null when the bundle has none.
        /// </summary>
        public Fragment GetFragment(Bundle bundle, string key)
        {
            if (!bundle.ContainsKey(key))
            {
                return null;
            }
            int index = bundle.GetInt(key);
            Fragment fragment = active.FirstOrDefault(f => f.Index == index);
            if (fragment == null)
            {
                throw new Java.Lang.IllegalStateException("Fragment no longer exists for key " + key + ": index " + index);
            }
            return fragment;
        }

        /// <summary>
        /// What the fragment's OnSaveInstanceState keeps, for a later instance of it; null when it
        /// keeps nothing.
        /// </summary>
        public Fragment.SavedState SaveFragmentInstanceState(Fragment fragment)
        {
            if (fragment.Index < 0 || fragment.Manager != this)
            {
                throw new Java.Lang.IllegalStateException("Fragment " + fragment + " is not currently in the FragmentManager");
            }
            // The support library also saves the fragment's view hierarchy state and a false
            // user-visible hint. This stub saves only what OnSaveInstanceState writes, so a
            // fragment that writes nothing gives null even when its views have state.
            if (fragment.State <= FragmentState.Initializing)
            {
                return null;
            }
            Bundle state = new Bundle();
            fragment.OnSaveInstanceState(state);
            return state.KeySet().Count > 0 ? new Fragment.SavedState(state) : null;
        }

        internal void Enqueue(FragmentTransaction transaction)
        {
            pending.Add(transaction);
            if (!executionPosted)
            {
                executionPosted = true;
                Looper.MainLooper.Enqueue(() =>
                {
                    executionPosted = false;
                    if (!executing)
                    {
                        ExecutePendingTransactions();
                    }
                }, 0);
            }
        }

        #region Operations of a transaction

        internal void AddFragment(Fragment fragment, int containerId, string tag)
        {
            if (fragment.Manager != null && fragment.Manager != this)
            {
                throw new Java.Lang.IllegalStateException("Fragment already added to another activity");
            }
            if (fragment.Added)
            {
                throw new Java.Lang.IllegalStateException("Fragment already added: " + fragment);
            }
            // The container id is taken as given. The support library throws IllegalStateException
            // when a fragment that already has a container id is added with a different non-zero
            // one; this stub does not.
            fragment.ContainerId = containerId;
            fragment.Tag = tag ?? fragment.Tag;
            MakeActive(fragment);
            fragment.Added = true;
            fragment.Detached = false;
            MoveToState(fragment, CurrentState);
        }

        internal void RemoveFragment(Fragment fragment)
        {
            if (!fragment.Added && fragment.Index < 0)
            {
                return;
            }
            fragment.Added = false;
            MoveToState(fragment, FragmentState.Initializing);
            active.Remove(fragment);
            fragment.Index = -1;
            fragment.Manager = null;
        }

        internal void DetachFragment(Fragment fragment)
        {
            if (fragment.Detached)
            {
                return;
            }
            fragment.Detached = true;
            fragment.Added = false;
            MoveToState(fragment, FragmentState.Created < CurrentState ? FragmentState.Created : CurrentState);
        }

        internal void AttachFragment(Fragment fragment)
        {
            if (!fragment.Detached)
            {
                return;
            }
            fragment.Detached = false;
            fragment.Added = true;
            MoveToState(fragment, CurrentState);
        }

        void MakeActive(Fragment fragment)
        {
            if (fragment.Index >= 0)
            {
                return;
            }
            int index = 0;
            while (active.Any(f => f.Index == index))
            {
                index++;
            }
            fragment.Index = index;
            fragment.Manager = this;
            active.Add(fragment);
        }

        #endregion

        #region The activity's lifecycle

        internal void DispatchCreate()
        {
            MoveAllToState(FragmentState.Created);
        }

        internal void DispatchActivityCreated()
        {
            MoveAllToState(FragmentState.ActivityCreated);
        }

        internal void DispatchStart()
        {
            MoveAllToState(FragmentState.Started);
        }

        internal void DispatchResume()
        {
            MoveAllToState(FragmentState.Resumed);
        }

        internal void DispatchPause()
        {
            MoveAllToState(FragmentState.Started);
        }

        internal void DispatchStop()
        {
            MoveAllToState(FragmentState.ActivityCreated);
        }

        internal void DispatchDestroy()
        {
            MoveAllToState(FragmentState.Initializing);
        }

        internal void DispatchConfigurationChanged(Configuration newConfig)
        {
            foreach (Fragment fragment in active.Where(f => f.Added).ToArray())
            {
                fragment.OnConfigurationChanged(newConfig);
            }
        }

        void MoveAllToState(FragmentState state)
        {
            CurrentState = state;
            foreach (Fragment fragment in active.ToArray())
            {
                MoveToState(fragment, fragment.Added ? state : (fragment.Detached && state > FragmentState.Created ? FragmentState.Created : state));
            }
        }

        /// <summary>
        /// Takes a fragment up or down its lifecycle, one state at a time, as Android does.
        /// </summary>
        void MoveToState(Fragment fragment, FragmentState target)
        {
            while (fragment.State < target)
            {
                switch (fragment.State)
                {
                    case FragmentState.Initializing:
                        fragment.PerformCreate();
                        fragment.State = FragmentState.Created;
                        break;
                    case FragmentState.Created:
                        fragment.PerformCreateView(Container(fragment));
                        fragment.State = FragmentState.ActivityCreated;
                        break;
                    case FragmentState.ActivityCreated:
                        fragment.PerformStart();
                        fragment.State = FragmentState.Started;
                        break;
                    // No fragment callback is made on reaching Resumed, where the support library
                    // calls the fragment's OnResume.
                    case FragmentState.Started:
                        fragment.State = FragmentState.Resumed;
                        break;
                }
            }
            while (fragment.State > target)
            {
                switch (fragment.State)
                {
                    // Leaving Resumed makes no call either, where the support library calls
                    // OnPause.
                    case FragmentState.Resumed:
                        fragment.State = FragmentState.Started;
                        break;
                    // Nor does leaving Started, where the support library calls OnStop.
                    case FragmentState.Started:
                        fragment.State = FragmentState.ActivityCreated;
                        break;
                    case FragmentState.ActivityCreated:
                        fragment.PerformDestroyView();
                        fragment.State = FragmentState.Created;
                        break;
                    case FragmentState.Created:
                        fragment.PerformDestroy();
                        fragment.State = FragmentState.Initializing;
                        break;
                }
            }
        }

        /// <summary>
        /// The view of the activity that the fragment's view goes into, or null for a fragment
        /// without a container.
        /// </summary>
        ViewGroup Container(Fragment fragment)
        {
            if (fragment.ContainerId == 0)
            {
                return null;
            }
            ViewGroup container = Host.FindViewById(fragment.ContainerId) as ViewGroup;
            if (container == null)
            {
                throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + fragment.ContainerId.ToString("x") + " for fragment " + fragment.GetType().Name);
            }
            return container;
        }

        #endregion
    }

    /// <summary>
    /// A set of fragment operations, run in order when committed.
    /// </summary>
    [Register("android/support/v4/app/FragmentTransaction", DoNotGenerateAcw = true)]
    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<Action> operations = new List<Action>();
        bool committed;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment)
        {
            return Add(containerViewId, fragment, null);
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            if (fragment.Tag != null && tag != null && fragment.Tag != tag)
            {
                throw new Java.Lang.IllegalStateException("Can't change tag of fragment " + fragment + ": was " + fragment.Tag + " now " + tag);
            }
            operations.Add(() => manager.AddFragment(fragment, containerViewId, tag));
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            operations.Add(() => manager.RemoveFragment(fragment));
            return this;
        }

        internal FragmentTransaction Attach(Fragment fragment)
        {
            operations.Add(() => manager.AttachFragment(fragment));
            return this;
        }

        internal FragmentTransaction Detach(Fragment fragment)
        {
            operations.Add(() => manager.DetachFragment(fragment));
            return this;
        }

        /// <summary>
        /// Queues the transaction to run on the UI loop; gives -1, as it is not put on the back
        /// stack.
        /// </summary>
        public int Commit()
        {
            // Unlike the support library, Commit never checks whether the activity has saved its
            // state. So it does not throw IllegalStateException after OnSaveInstanceState, and it
            // does exactly what CommitAllowingStateLoss does.
            if (committed)
            {
                throw new Java.Lang.IllegalStateException("commit already called");
            }
            committed = true;
            manager.Enqueue(this);
            return -1;
        }

        public int CommitAllowingStateLoss()
        {
            return Commit();
        }

        internal void Run()
        {
            foreach (Action operation in operations)
            {
                operation();
            }
        }
    }
}

// Stands in for Android.Support.V4.App.Fragment of the Xamarin Android support library
// (android.support.v4.app.Fragment): a part of an activity's screen with a lifecycle of its own. Its
// FragmentManager runs the lifecycle (OnCreate, OnCreateView, OnStart … OnDestroyView, OnDestroy) as
// transactions add and remove it and as the activity goes through its own, and puts the fragment's view
// into its container.
using System;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.App
{
    [Register("android/support/v4/app/Fragment", DoNotGenerateAcw = true)]
    public class Fragment : Java.Lang.Object
    {
        public Fragment()
        {
            UserVisibleHint = true;
            Index = -1;
        }

        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            UserVisibleHint = true;
            Index = -1;
        }

        public Bundle Arguments { get; set; }

        /// <summary>
        /// The activity the fragment is attached to, or null.
        /// </summary>
        public FragmentActivity Activity
        {
            get { return Manager != null ? Manager.Host : null; }
        }

        public Context Context
        {
            get { return Activity; }
        }

        /// <summary>
        /// The view OnCreateView gave, while the fragment has one.
        /// </summary>
        public Android.Views.View View { get; private set; }

        /// <summary>
        /// True while the fragment is added to its activity.
        /// </summary>
        public bool IsAdded
        {
            get { return Manager != null && Added; }
        }

        public bool RetainInstance { get; set; }

        public bool UserVisibleHint { get; set; }

        #region State kept by the FragmentManager

        internal FragmentManager Manager { get; set; }

        internal FragmentState State { get; set; }

        internal bool Added { get; set; }

        internal bool Detached { get; set; }

        /// <summary>
        /// The position of the fragment among its manager's active fragments, or -1.
        /// </summary>
        internal int Index { get; set; }

        internal int ContainerId { get; set; }

        internal string Tag { get; set; }

        internal bool MenuVisible { get; private set; } = true;

        /// <summary>
        /// The state that SetInitialSavedState gave, passed to OnCreate and OnCreateView.
        /// </summary>
        internal Bundle SavedFragmentState { get; set; }

        internal void PerformCreate()
        {
            OnCreate(SavedFragmentState);
        }

        /// <summary>
        /// Makes the fragment's view and puts it into its container (a view of the activity).
        /// </summary>
        internal void PerformCreateView(ViewGroup container)
        {
            View = OnCreateView(LayoutInflater.From(Activity), container, SavedFragmentState);
            if (View != null && container != null)
            {
                container.AddView(View);
            }
        }

        internal void PerformStart()
        {
            OnStart();
        }

        internal void PerformDestroyView()
        {
            Android.Views.View view = View;
            OnDestroyView();
            if (view != null && view.ParentGroup != null)
            {
                view.ParentGroup.RemoveView(view);
            }
            View = null;
        }

        internal void PerformDestroy()
        {
            OnDestroy();
            SavedFragmentState = null;
        }

        #endregion

        public void SetInitialSavedState(SavedState state)
        {
            if (Index >= 0)
            {
                throw new Java.Lang.IllegalStateException("Fragment already active");
            }
            SavedFragmentState = state != null ? state.State : null;
        }

        /// <summary>
        /// Whether the fragment's options menu items are shown (a pager hides those of its pages
        /// off screen).
        /// </summary>
        public void SetMenuVisibility(bool menuVisible)
        {
            MenuVisible = menuVisible;
        }

        #region Lifecycle callbacks

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        #endregion

        /// <summary>
        /// The state of a fragment, as FragmentManager.SaveFragmentInstanceState keeps it for a later
        /// instance of it.
        /// </summary>
        [Register("android/support/v4/app/Fragment$SavedState", DoNotGenerateAcw = true)]
        public class SavedState : Java.Lang.Object, IParcelable
        {
            internal SavedState(Bundle state)
            {
                State = state;
            }

            internal Bundle State { get; }
        }
    }

    /// <summary>
    /// Where a fragment is in its lifecycle, in Android's order.
    /// </summary>
    internal enum FragmentState
    {
        Initializing = 0,
        Created = 1,
        ActivityCreated = 2,
        Started = 3,
        Resumed = 4,
    }
}

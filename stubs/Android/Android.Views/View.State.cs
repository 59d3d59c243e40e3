// Stands in for more of Android.Views.View of Xamarin's Mono.Android (android.view.View): its parent, its
// tree's observer, focus, the flags and modes a view keeps (kept in fields, drawing nothing), and its
// property animator.
using System;
using Java.Lang;

namespace Android.Views
{
    public partial class View
    {
        ViewTreeObserver treeObserver;

        /// <summary>
        /// The group that holds the view, or null.
        /// </summary>
        public IViewParent Parent
        {
            get { return ParentGroup; }
        }

        /// <summary>
        /// The observer of the view's tree: the one of its topmost view, shared by all its views.
        /// </summary>
        public ViewTreeObserver ViewTreeObserver
        {
            get
            {
                View root = RootView;
                if (root.treeObserver == null)
                {
                    root.treeObserver = new ViewTreeObserver();
                }
                return root.treeObserver;
            }
        }

        public virtual bool Clickable { get; set; }

        public virtual bool Focusable { get; set; }

        public virtual bool FocusableInTouchMode { get; set; }

        public virtual TextAlignment TextAlignment { get; set; }

        public virtual OverScrollMode OverScrollMode { get; set; }

        public virtual ScrollbarStyles ScrollBarStyle { get; set; }

        public virtual StatusBarVisibility SystemUiVisibility { get; set; }

        public bool ScrollbarFadingEnabled { get; set; }

        /// <summary>
        /// The view has focus: the host gave it when typing into it.
        /// </summary>
        internal bool IsFocused { get; private set; }

        /// <summary>
        /// Gives this view the focus of its tree, taking it from the view that had it.
        /// </summary>
        internal void TakeFocus()
        {
            View focused = RootView.FindFocus();
            if (focused != null)
            {
                focused.IsFocused = false;
            }
            IsFocused = true;
        }

        /// <summary>
        /// A view is shown when it and all its parents are visible.
        /// </summary>
        public virtual bool IsShown
        {
            get
            {
                for (View current = this; current != null; current = current.ParentGroup)
                {
                    if (current.Visibility != ViewStates.Visible)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// The focused view in this view's tree, or null.
        /// </summary>
        public virtual View FindFocus()
        {
            return IsFocused ? this : null;
        }

        public void SetWillNotDraw(bool willNotDraw)
        {
        }

        public virtual void JumpDrawablesToCurrentState()
        {
        }

        /// <summary>
        /// Runs the action on the UI loop after the delay (the next animation frame, for the stand-in,
        /// is the next turn of the loop).
        /// </summary>
        public void PostOnAnimationDelayed(IRunnable action, long delayMillis)
        {
            PostDelayed(action, delayMillis);
        }

        public ViewPropertyAnimator Animate()
        {
            return new ViewPropertyAnimator(this);
        }
    }
}

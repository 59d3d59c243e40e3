/*
 * An abstract Android base for a callout anchored to a span of text in a TextView. It holds the
 * source view and scroll view through weak references, so it does not keep them alive. Subclasses
 * supply sizing, dismissal and Update. A global layout listener calls Update on each layout pass,
 * and while the orientation flag is set it runs a second Update on a background task and then
 * clears the flag, which raises OnCalloutFinishedRotating. GetTargetRect turns the text range into
 * window coordinates, which UpdateSourceRect stores as the callout target before asking the
 * subclass to resize.
 */
using System;

// platform-specific
using Android.Views;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;

using Android.Content;
using Android.Webkit;
using Android.Util;
using Java.Lang;

// qdex
using Cyvator.qdex.Core.Common.Types;
using Cyvator.qdex.Core.Common.Classes;

namespace Cyvator.qdex.Play.Droid.Common
{
    public abstract class QAndroidCalloutBase : QCalloutBase, IDisposable
    {
        /// <summary>
        /// NativeView and ScrollView must be assigned before they are read, because their getters
        /// call TryGetTarget on these fields directly.
        /// </summary>
        private WeakReference<View> nativeView;
        private WeakReference<ScrollView> scrollView;

        private bool orientationIsChanging;

        #region Calloutable Protected/Private
        protected abstract void UpdateCalloutSize();
        #endregion Calloutable Protected/Private

        #region Disposable Public
        public abstract void Dispose();
        #endregion Disposable Public

        #region Calloutable Public
        public abstract override void Dismiss(bool animated = false);
        #endregion Calloutable Public

        #region Events
        public event EventHandler OnCalloutFinishedRotating;
        #endregion Events

        #region Properties Derived
        protected bool OrientationIsChanging
        {
            get
            {
                return orientationIsChanging;
            }

            // Setting false raises OnCalloutFinishedRotating with null event args on every such
            // assignment, while setting true raises nothing.
            set
            {
                orientationIsChanging = value;

                if (!value)
                {
                    OnCalloutFinishedRotating?.Invoke(this, null);
                }
            }
        }

        protected ScrollView ScrollView
        {
            get
            {
                ScrollView view;
                // Yields null once the referenced ScrollView has been collected.
                scrollView.TryGetTarget(out view);
                return view;
            }

            set
            {
                scrollView = new WeakReference<ScrollView>(value);
            }
        }

        protected View NativeView
        {
            get
            {
                View view;
                nativeView.TryGetTarget(out view);
                return view;
            }

            set
            {
                nativeView = new WeakReference<View>(value);
            }
        }

        protected QCalloutTarget CalloutTarget
        {
            get;
            set;
        }

        protected QCalloutTextRange TextRange
        {
            get;
            set;
        }

        protected bool CalloutWillFitWithinScreenIfPlacedAboveTarget
        {
            get;
            set;
        }

        protected QCalloutLayout ArrowLayout
        {
            get;
            set;
        }

        #endregion Properties Derived

        #region Methods Derived
        /// <summary>
        /// Checks for null before checking the type, so each failure gets its own exception
        /// message; the object is returned unchanged, only cast.
        /// </summary>
        protected View GetNativeView(IDisposable view)
        {
            if (view == null)
            {
                throw new QCalloutException("View is null");
            }

            if (!(view is View))
            {
                throw new QCalloutException("View is not a native view.");
            }

            return (view as View);
        }

        protected QGlobalLayoutListener GlobalLayoutListener
        {
            get;
            set;
        }

        /// <summary>
        /// Holds a strong reference to its callout until Dispose clears it, after which
        /// OnGlobalLayout returns without doing anything.
        /// </summary>
        protected class QGlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
        {
            private QAndroidCalloutBase callout;

            public QGlobalLayoutListener(QAndroidCalloutBase callout)
            {
                this.callout = callout;
            }

            public void OnGlobalLayout()
            {
                // The local copy is what the background task captures, so clearing the field in
                // Dispose does not affect a task already queued.
                var calloutRef = callout;

                if (calloutRef == null) { return; }

                try
                {
                    calloutRef.Update();

                    if (calloutRef.OrientationIsChanging)
                    {
                        // The second Update and the flag reset run on a thread-pool thread, so
                        // OnCalloutFinishedRotating is raised off the layout callback's thread;
                        // ObjectDisposedException is swallowed there as well.
                        System.Threading.Tasks.Task.Run(() => {
                            try
                            {
                                calloutRef.Update();
                                calloutRef.OrientationIsChanging = false;
                            }
                            catch (ObjectDisposedException)
                            {
                            }
                        });
                    }
                }
                catch (ObjectDisposedException)
                {
                }
            }

            protected override void Dispose(bool disposing)
            {
                this.callout = null;
                base.Dispose(disposing);
            }
        }

        public override bool ApplicationHasFocus
        {
            get;
            set;
        }

        protected void SetSourceView(View view)
        {
            NativeView = view;
        }

        protected void SetSourceRect(QCalloutTarget target)
        {
            CalloutTarget = target;
        }

        protected void UpdateSourceRect()
        {
            // Requires NativeView to hold a TextView and TextRange to be set.
            var rect = GetTargetRect(NativeView as TextView, TextRange);

            // Converts edges to origin plus size, e.g. Left 40, Top 10, Right 160, Bottom 50 gives
            // width 120 and height 40.
            CalloutTarget = new QCalloutTarget(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);

            UpdateCalloutSize();
        }

        public virtual void Update()
        {
        }

        /// <summary>
        /// Vertical bounds always come from the first line of the range, shifted by the view's
        /// window y, even when the range spans lines. For a single line, if the view sits at window
        /// x 20, the line starts at 0, and the range runs from x 30 to x 90, Left becomes 50 and
        /// Right becomes 110. A multiline range instead spans the whole view width, starting from
        /// GetX, which is the position in the parent rather than the window.
        /// </summary>
        public static Rect GetTargetRect(TextView textView, QCalloutTextRange range)
        {
            var result = new Rect();

            var layout = textView.Layout;

            var xStart = (int)layout.GetPrimaryHorizontal(range.Start);
            var xEnd = (int)layout.GetPrimaryHorizontal(range.End);

            var lineStart = layout.GetLineForOffset(range.Start);
            var lineEnd = layout.GetLineForOffset(range.End);

            var multiline = !(lineStart == lineEnd);

            layout.GetLineBounds(lineStart, result);

            var viewOrigin = new int[2];
            textView.GetLocationInWindow(viewOrigin);

            var viewY = viewOrigin[1];

            result.Top += viewY;
            result.Bottom += viewY;

            if (!multiline)
            {
                result.Left += viewOrigin[0] + xStart;
                result.Right = result.Left + xEnd - xStart;
            }
            else
            {
                result.Left = (int)textView.GetX();
                result.Right = (int)textView.GetX() + textView.Width;
            }

            return result;
        }

        /// <summary>
        /// Acts only while the orientation is changing. It takes the top of the range's first line
        /// and the bottom of its last line, offset by the view's hit rect within its parent, and
        /// subtracts the action bar height. For example, a line top of 300, a hit rect top of 100
        /// and an action bar of 56 scroll to 344. It scrolls to the top when the callout fits above
        /// the target, otherwise to the bottom.
        /// </summary>
        protected void ScrollToTargetView()
        {
            if (!OrientationIsChanging) { return; }

            var textView = NativeView as TextView;
            var layout = textView.Layout;

            var lineStart = layout.GetLineForOffset(TextRange.Start);
            var lineEnd = layout.GetLineForOffset(TextRange.End);

            var y1 = layout.GetLineTop(lineStart);
            var y2 = layout.GetLineBottom(lineEnd);

            var viewBounds = new Rect();
            textView.GetHitRect(viewBounds);

            var textViewTop = y1 + viewBounds.Top;
            var textViewBottom = y2 + viewBounds.Top;

            int actionBarHeight = 0;
            TypedValue tv = new TypedValue();
            DisplayMetrics outMetrics = new DisplayMetrics();
            (QAndroidContext.CurrentContext.WindowManager.DefaultDisplay).GetMetrics(outMetrics);

            // If the theme does not resolve ActionBarSize, the height stays 0 and no adjustment is
            // made.
            if (QAndroidContext.CurrentContext.Theme.ResolveAttribute(Android.Resource.Attribute.ActionBarSize, tv, true))
            {
                actionBarHeight = Android.Util.TypedValue.ComplexToDimensionPixelSize(tv.Data, outMetrics);
            }

            textViewTop -= actionBarHeight;
            textViewBottom -= actionBarHeight;

            ScrollView.SmoothScrollTo(0, CalloutWillFitWithinScreenIfPlacedAboveTarget ? textViewTop : textViewBottom);
        }

        public override void Display()
        {
        }

        #endregion Methods Derived

        protected void DocumentReadingActivity_OnDocumentReadingActivityPaused(object sender, EventArgs e)
        {
            ApplicationHasFocus = false;
        }

        /// <summary>
        /// Dismisses with the default of no animation.
        /// </summary>
        protected void DocumentReadingActivity_OnDocumentReadingActivityInteraction(object sender, EventArgs e)
        {
            ApplicationHasFocus = true;
            Dismiss();
        }

        protected void DocumentReadingActivity_OnActivityDisposing(object sender, EventArgs e)
        {
            Dismiss();
        }
    }
}

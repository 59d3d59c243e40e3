/*
 * Shows a learning-module document as a callout made of two parts: an arrow popup pointing at a
 * target rectangle and a separate dialog activity that renders a document loaded for the callout.
 * Configure checks the target, attaches a global layout listener, loads the document synchronously
 * and prepares the intent for the dialog activity. Display shows the arrow, starts that activity
 * and remembers the document that was current. When the dialog raises OnActivityCreated,
 * UpdateCalloutSize measures its content and places it above or below the target. Dismiss hides
 * both parts and restores the remembered document, and the dialog's destruction disposes the whole
 * callout and removes its event subscriptions.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using System.Threading.Tasks;
using Orientation = Android.Content.Res.Orientation;

using Unity;

using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Common.Classes;
using Cyvator.qdex.Core.Common.Types;
using Cyvator.qdex.Core.Parser;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Play.Droid.Activities;
using Cyvator.qdex.Play.Droid.Pager;
using Android.OS;
using static Android.Views.ViewGroup;
using Android.Util;


namespace Cyvator.qdex.Play.Droid.Common
{
    public class QModuleCallout : QAndroidCalloutBase, IQModuleCallout
    {
        /// <summary>
        /// Top edge of the screen in pixels; a callout placed above the target must keep its top at
        /// or below this value, or it flips below.
        /// </summary>
        private const int ScreenTopYLocation = 0;
        /// <summary>
        /// Width in density-independent units, multiplied by screen density and then capped by the
        /// screen-width factor.
        /// </summary>
        private const int PopupWindowBaseWidth = 575;
        /// <summary>
        /// Height in density-independent units for the dialog while its content cannot be measured
        /// yet.
        /// </summary>
        private const int LoadingWindowHeightFactor = 30;

        /// <summary>
        /// Built in Configure and started in Display; the IS_A_MODULE_CALLOUT extra is the only
        /// data it carries.
        /// </summary>
        private Intent documentActivityIntent;

        /// <summary>
        /// Held weakly so the callout does not keep a finished dialog activity alive; the getter
        /// yields null once the target is gone.
        /// </summary>
        private WeakReference<QDocumentReadingActivityDialog> documentActivity;
        private QArrowPopupWindow arrowWindow;

        /// <summary>
        /// Top-left screen position handed to the dialog through Update: X centres it on the
        /// target, Y puts it above or below.
        /// </summary>
        private Point calloutRectPoint;
        private QDocumentRoot calloutDocumentRoot;

        /// <summary>
        /// Document that was current when Display ran; Dismiss writes it back to
        /// QContext.CurrentDocument.
        /// </summary>
        private QDocumentRoot parentDocument;

        [InjectionConstructor]
        public QModuleCallout()
        {
            // Registered before Initialize; Dispose clears this shared slot only while it still
            // points at this instance.
            QAndroidContext.CurrentModuleCallout = this;

            Initialize();
        }

        public QDocumentReadingActivityDialog DocumentActivity
        {
            get
            {
                if (documentActivity == null)
                {
                    return null;
                }

                documentActivity.TryGetTarget(out QDocumentReadingActivityDialog target);

                return target;
            }

            set
            {
                // Handlers come off the previous activity first, so an old dialog stops calling
                // into this callout.
                QDocumentReadingActivityDialog current = DocumentActivity;
                if (current != null)
                {
                    current.OnActivityCreated -= DocumentReadingActivity_OnActivityCreated;
                    current.OnActivityDestroy -= DocumentReadingActivity_OnActivityDestroy;
                }

                documentActivity = new WeakReference<QDocumentReadingActivityDialog>(value);
                // Sizing runs against the new activity; the two subscriptions below read the
                // property back, so value must not be null.
                UpdateCalloutSize();

                DocumentActivity.OnActivityCreated += DocumentReadingActivity_OnActivityCreated;
                DocumentActivity.OnActivityDestroy += DocumentReadingActivity_OnActivityDestroy;
            }
        }

        public override bool IsVisible
        {
            get
            {
                if (arrowWindow == null) { return false; }
                // Visibility follows the arrow window alone; the dialog activity is not checked.
                return arrowWindow.IsShowing;
            }
        }

        internal int PopupWindowWidth { get; private set; }

        public override void Dismiss(bool animated = false)
        {
            if (!IsVisible) { return; }

            // QArrowPopupWindow overrides Dismiss with an empty body, so ForceDismiss removes the
            // arrow and the dialog activity is finished along with it.
            arrowWindow.ForceDismiss();
            // The dialog may already be collected, in which case only the arrow is closed.
            DocumentActivity?.Finish();
            QContext.CurrentDocument = parentDocument;
        }

        public override void Display()
        {
            if (IsVisible) { return; }
            // Size and source rect are recomputed after base.Display so the arrow is placed from
            // the target's current rectangle.
            base.Display();

            UpdateCalloutSize();
            UpdateSourceRect();

            // The arrow's top sits one triangle height above the target when the callout goes
            // above, otherwise at the target's bottom edge.
            arrowWindow.ShowAtLocation(
                NativeView,
                GravityFlags.Top | GravityFlags.Left,
                (int)CalloutTarget.X, CalloutWillFitWithinScreenIfPlacedAboveTarget
                    ? (int)CalloutTarget.Y - QCalloutLayout.CalloutTriangleHeight
                    : (int)CalloutTarget.EndY
            );

            // The dialog starts only after the arrow is showing; its final size and position come
            // later, from UpdateCalloutSize on OnActivityCreated.
            QAndroidContext.CurrentContext.StartActivity(documentActivityIntent);

            parentDocument = QContext.CurrentDocument;
        }

        public override void Configure(IDisposable anchor, QCalloutTarget calloutTarget, string content)
        {
            // Passing default(QCalloutTextRange) means a range from an earlier Configure call is
            // not kept.
            Configure(anchor, calloutTarget, content, default(QCalloutTextRange));
        }

        public override void Configure(IDisposable anchor, QCalloutTarget calloutTarget, string content, QCalloutTextRange range)
        {
            // A zero-sized target is rejected before any field changes, so the previous source
            // view and rect remain.
            if (calloutTarget.IsZero)
            {
                throw new QCalloutException("Target size cannot be zero.");
            }

            TextRange = range;

            SetSourceView(GetNativeView(anchor));
            SetSourceRect(calloutTarget);

            QViewPager viewPager = (QViewPager)QContext.ViewPager;

            // Kept in GlobalLayoutListener so Dispose can remove this same instance from the
            // pager's tree observer.
            GlobalLayoutListener = new QGlobalLayoutListener(this);
            viewPager.ViewTreeObserver.AddOnGlobalLayoutListener(GlobalLayoutListener);

            // The load runs on the thread pool and Wait blocks until calloutDocumentRoot is set;
            // an exception from LoadDocument leaves Configure wrapped in an AggregateException.
            Task.Run(
                async () =>
                {
                    calloutDocumentRoot = await QContext.LibraryManager.LoadDocument(QContext.CurrentDocument.LearningModuleId, true, content);
                }
            ).Wait();

            // Published through the shared context, since the intent itself carries only the
            // module-callout flag.
            QAndroidContext.CalloutDocumentRoot = calloutDocumentRoot;

            documentActivityIntent =
                new Intent(QAndroidContext.CurrentContext, typeof(QDocumentReadingActivityDialog));
            documentActivityIntent.PutExtra("IS_A_MODULE_CALLOUT", true);
        }

        protected override void UpdateCalloutSize()
        {
            try
            {
                double density = QContext.Device.ScreenDensity;
                // Density 2.0 gives a 60-pixel height, used as the dialog height until the content
                // can be measured.
                int arrowHeight = (int) (LoadingWindowHeightFactor * density);

                Point deviceScreenSize = new Point(0, 0);
                QAndroidContext.CurrentContext.WindowManager.DefaultDisplay.GetSize(deviceScreenSize);

                // Adding 0.5 before the cast rounds to nearest: density 2.0 gives 1150.5, cast to
                // 1150, unless the screen-width cap is smaller.
                PopupWindowWidth = (int)Math.Min(PopupWindowBaseWidth * density + 0.5, deviceScreenSize.X * MAX_CALLOUT_WIDTH_FACTOR);

                // First guess from the target's vertical centre: on a 1920-pixel-tall screen a
                // MiddleY of 1000 is at least 960, so the callout goes above; it is checked again
                // once the real height is known.
                CalloutWillFitWithinScreenIfPlacedAboveTarget = CalloutTarget.MiddleY >= deviceScreenSize.Y / 2;
                if (CalloutWillFitWithinScreenIfPlacedAboveTarget)
                {
                    // Above: the loading-height dialog ends one triangle height over the target's
                    // top.
                    calloutRectPoint.Y = (int)CalloutTarget.Y - QCalloutLayout.CalloutTriangleHeight - arrowHeight;
                }
                else
                {
                    calloutRectPoint.Y = (int)CalloutTarget.EndY + QCalloutLayout.CalloutTriangleHeight;
                }

                // Centred on the target: MiddleX 540 with a width of 1000 gives X = 40.
                calloutRectPoint.X = (int)CalloutTarget.MiddleX - PopupWindowWidth / 2;

                // The arrow layout draws its triangle from this flag, so it has to match the
                // chosen side.
                if (ArrowLayout != null) { ArrowLayout.CalloutWillFitWithinScreenIfPlacedAboveTarget = CalloutWillFitWithinScreenIfPlacedAboveTarget; }
                if (arrowWindow != null) 
                {
                    // The arrow window spans the target's width and is one triangle tall.
                    arrowWindow.Width = (int)CalloutTarget.Width;
                    arrowWindow.Height = QCalloutLayout.CalloutTriangleHeight;
                }

                if (DocumentActivity != null)
                {
                    // Expected hierarchy inside the dialog: this container, a ViewPager, a
                    // ScrollView and then the content layout.
                    var parentLayout = DocumentActivity.Window.DecorView.FindViewById<FrameLayout>(Resource.Id.toolbar_container_id);

                    // Until the pager and scroll view exist, the dialog gets the loading size at
                    // the provisional point and sizing stops here.
                    if (!(parentLayout.GetChildAt(0) is ViewPager viewPager) ||
                        !(viewPager.GetChildAt(0) is ScrollView scrollView))
                    {
                        DocumentActivity?.Update(calloutRectPoint, new Size(PopupWindowWidth, arrowHeight));
                        return;
                    }

                    // Makes the frame include gone children when it measures.
                    parentLayout.MeasureAllChildren = true;

                    // If the scroll view's first child is not a RelativeLayout, the dialog is left
                    // without a size or position update.
                    if (scrollView.GetChildAt(0) is RelativeLayout contentLayout)
                    {
                        int width = PopupWindowWidth;
                        // The cap is 49% of the screen height in pixels.
                        int height = (int) (deviceScreenSize.Y * MAX_CALLOUT_HEIGHT_FACTOR);

                        // AtMost specs let the content take its natural size, up to the width and
                        // height caps.
                        int widthSpec = View.MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost);
                        int heightSpec = View.MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.AtMost);

                        contentLayout.Measure(widthSpec, heightSpec);

                        int finalWith = contentLayout.MeasuredWidth;
                        int finalHeight = contentLayout.MeasuredHeight;

                        if (CalloutWillFitWithinScreenIfPlacedAboveTarget)
                        {
                            // With target Y 400, a triangle height of 20 and a measured height of
                            // 500 this is -120, above the screen top, so the callout flips below.
                            int topYBoundary = ((int)CalloutTarget.Y - (QCalloutLayout.CalloutTriangleHeight + finalHeight));
                            CalloutWillFitWithinScreenIfPlacedAboveTarget = topYBoundary >= ScreenTopYLocation;

                            if (CalloutWillFitWithinScreenIfPlacedAboveTarget)
                            {
                                calloutRectPoint.Y = (int)CalloutTarget.Y - QCalloutLayout.CalloutTriangleHeight - finalHeight;
                            }
                            else
                            {
                                // The arrow layout has to learn about the flip so its triangle is
                                // drawn for the lower side.
                                if (ArrowLayout != null) { ArrowLayout.CalloutWillFitWithinScreenIfPlacedAboveTarget = CalloutWillFitWithinScreenIfPlacedAboveTarget; }
                                calloutRectPoint.Y = (int)CalloutTarget.EndY + QCalloutLayout.CalloutTriangleHeight;
                            }
                        }

                        // The arrow moves to the final side before the dialog is resized.
                        UpdateArrow();

                        DocumentActivity.Update(calloutRectPoint, new Size(finalWith, finalHeight));

                        return;
                    }
                }
            }
            catch (NotSupportedException e)
            {
                // NotSupportedException is logged at the default level and anything else as an
                // error; neither escapes, so a failed pass leaves the last position.
                QLog.LogException(this, e);
            }
            catch (Exception e)
            {
                QLog.LogException(this, e, QLogLevel.Error);
            }
        }

        private void UpdateArrow()
        {
            // -1 for width and height keeps the arrow's current size; true forces the reposition
            // even when the position seems unchanged.
            arrowWindow.Update(
                (int)CalloutTarget.X, CalloutWillFitWithinScreenIfPlacedAboveTarget
                    ? (int)CalloutTarget.Y - QCalloutLayout.CalloutTriangleHeight
                    : (int)CalloutTarget.EndY, -1, -1, true);

            // Redraws the triangle in case the chosen side changed.
            ArrowLayout.Invalidate();
        }

        public override void Update()
        {
            // Dispose clears NativeView, so an update arriving after disposal does nothing.
            if (NativeView == null) { return; }

            try
            {
                // Scrolling comes first so UpdateSourceRect reads the target's new on-screen
                // rectangle before the arrow follows it.
                ScrollToTargetView();
                UpdateSourceRect();
                UpdateArrow();
                base.Update();
            }
            catch (ObjectDisposedException e)
            {
                // Disposed native objects are logged at the default level; other errors at Error.
                QLog.LogException(this, e);
            }
            catch (Exception e)
            {
                QLog.LogException(this, e, QLogLevel.Error);
            }
        }

        private void Initialize()
        {
            // Inflated with a null parent because it becomes the arrow popup's content view.
            ArrowLayout = (QCalloutLayout)LayoutInflater.From(QAndroidContext.CurrentContext).Inflate(Resource.Layout.callout_arrow, null);
            ArrowLayout.Initialize(QColor.LightGray);

            arrowWindow = new QArrowPopupWindow
            {
                ContentView = ArrowLayout,
                Focusable = false,
                AnimationStyle = Android.Resource.Style.AnimationTranslucent,
                OutsideTouchable = false
            };
            // The transparent background leaves only the drawn triangle visible.
            arrowWindow.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            calloutRectPoint = new Point();

            QViewPager viewPager = QContext.ViewPager as QViewPager;
            // The scroll view is the pager's first child; without it, or without a reading
            // activity, no activity events are subscribed.
            ScrollView = (viewPager?.GetChildAt(0) as ScrollView);

            if (ScrollView == null)
            {
                return;
            }

            var activity = QAndroidContext.CurrentContext as QDocumentReadingActivity;

            if (activity == null) { return; }

            // Each handler added here is removed again in Dispose(bool).
            activity.OnDocumentReadingActivityCleanup += DocumentReadingActivity_OnActivityDisposing;
            activity.OnDocumentReadingActivityPaused += DocumentReadingActivity_OnDocumentReadingActivityPaused;
            activity.OnDocumentReadingActivityInteraction += DocumentReadingActivity_OnDocumentReadingActivityInteraction;
            activity.OnDeviceOrientationChanged += DocumentReadingActivity_OnDeviceOrientationChanged;
        }

        private void DocumentReadingActivity_OnActivityCreated(object sender, EventArgs e)
        {
            // The dialog's window now exists, so its content can be measured and placed.
            UpdateCalloutSize();
        }

        private void DocumentReadingActivity_OnActivityDestroy(object sender, EventArgs e)
        {            
            // Closing the dialog also takes down the arrow and releases every resource of the
            // callout.
            arrowWindow.ForceDismiss();
            Dispose();
        }

        private void DocumentReadingActivity_OnDeviceOrientationChanged(object sender, Orientation e)
        {
            // Only raises the flag; no resizing happens here.
            OrientationIsChanging = true;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Another callout may have registered since, so only this instance clears the
                // slot.
                if (QAndroidContext.CurrentModuleCallout == this)
                {
                    QAndroidContext.CurrentModuleCallout = null;
                }

                if (QAndroidContext.CurrentContext is QDocumentReadingActivity activity)
                {
                    activity.OnDeviceOrientationChanged -= DocumentReadingActivity_OnDeviceOrientationChanged;
                    activity.OnDocumentReadingActivityCleanup -= DocumentReadingActivity_OnActivityDisposing;
                    activity.OnDocumentReadingActivityPaused -= DocumentReadingActivity_OnDocumentReadingActivityPaused;
                    activity.OnDocumentReadingActivityInteraction -= DocumentReadingActivity_OnDocumentReadingActivityInteraction;
                }

                if (DocumentActivity != null)
                {
                    DocumentActivity.OnActivityCreated -= DocumentReadingActivity_OnActivityCreated;
                    DocumentActivity.OnActivityDestroy -= DocumentReadingActivity_OnActivityDestroy;
                }

                QViewPager calloutWrapperView = QContext.ViewPager as QViewPager;
                if (calloutWrapperView != null)
                {
                    // RemoveOnGlobalLayoutListener exists from API 16; earlier versions only offer
                    // RemoveGlobalOnLayoutListener.
                    if ((int)Build.VERSION.SdkInt >= 16)
                    {
                        calloutWrapperView.ViewTreeObserver.RemoveOnGlobalLayoutListener(GlobalLayoutListener);
                    }
                    else
                    {
                        calloutWrapperView.ViewTreeObserver.RemoveGlobalOnLayoutListener(GlobalLayoutListener);
                    }

                    GlobalLayoutListener.Dispose();
                    GlobalLayoutListener = null;
                }

                if (arrowWindow != null)
                {
                    arrowWindow.Dispose();
                    arrowWindow = null;
                }

                if (ArrowLayout != null)
                {
                    ArrowLayout.Dispose();
                    ArrowLayout = null;
                }

                if (documentActivityIntent != null)
                {
                    documentActivityIntent.Dispose();
                    documentActivityIntent = null;
                }

                // Clearing NativeView makes later Update calls return at once.
                ScrollView = null;
                NativeView = null;
            }
        }

        public override void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Arrow popup whose ordinary Dismiss, whoever calls it, leaves it showing; ForceDismiss is
        /// its only way to close.
        /// </summary>
        private class QArrowPopupWindow : PopupWindow
        {
            public override void Dismiss()
            {
            }

            public void ForceDismiss()
            {
                base.Dismiss();
            }
        }
    }
}

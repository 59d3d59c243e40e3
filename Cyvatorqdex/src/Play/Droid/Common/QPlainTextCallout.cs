/*
 * Shows a short plain-text callout as two popup windows: a white text box and a separate arrow
 * pointing at a target rectangle. Configure stores the anchor view, target and text and attaches a
 * global layout listener. Display measures the text, chooses a side above or below the target,
 * shows both windows and dims what lies behind the box. Update scrolls to the target and moves
 * both windows again. Dismissing the box window first closes the arrow and then disposes the
 * callout in the background, unless the app is in multi-window mode without focus.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Unity;

using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Common.Classes;
using Cyvator.qdex.Core.Common.Types;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Play.Droid.Activities;
using Cyvator.qdex.Play.Droid.Pager;
using Orientation = Android.Content.Res.Orientation;

namespace Cyvator.qdex.Play.Droid.Common
{
    public class QPlainTextCallout : QAndroidCalloutBase, IQPlainTextCallout
    {
        /// <summary>
        /// Box background, shared by all instances; the arrow layout is initialized with the same
        /// white.
        /// </summary>
        private static readonly Color calloutBackgroundColor = QColorExtensions.ToColor(QColor.White);

        /// <summary>
        /// Last text passed to Configure; the TextView shows the same string.
        /// </summary>
        private string content;

        /// <summary>
        /// The box window; through ChildPopupWindow it closes the arrow, and it disposes this
        /// callout when dismissed.
        /// </summary>
        private QPopupWindow calloutWindow;
        private PopupWindow arrowWindow;
        private LinearLayout calloutLayout;
        private TextView calloutTextContent;

        /// <summary>
        /// Top-left screen position of the box, set by UpdateCalloutSize and reused by Update.
        /// </summary>
        private Point calloutRectPoint;

        [InjectionConstructor]
        public QPlainTextCallout()
        {
            Initialize();
        }

        public override bool IsVisible
        {
            get
            {
                // Both the box and the arrow must be showing; after Dispose both fields are null,
                // so this returns false.
                if (calloutWindow == null || arrowWindow == null) { return false; }
                return calloutWindow.IsShowing && arrowWindow.IsShowing;
            }
        }

        public override void Dismiss(bool animated = false)
        {
            if (!IsVisible) { return; }
            // Only the box is dismissed here, because QPopupWindow.Dismiss closes the arrow and
            // disposes this callout.
            calloutWindow.Dismiss();
        }

        public override void Display()
        {
            if (IsVisible) { return; }

            // Sizes and positions are computed before showing so both windows appear in place.
            UpdateCalloutSize();

            calloutWindow.ShowAtLocation(
                this.NativeView,
                GravityFlags.Top | GravityFlags.Left,
                calloutRectPoint.X,
                calloutRectPoint.Y);

            // The arrow's top sits one triangle height above the target when the box goes above,
            // otherwise at the target's bottom edge.
            arrowWindow.ShowAtLocation(
                this.NativeView,
                GravityFlags.Top | GravityFlags.Left,
                (int)CalloutTarget.X,
                CalloutWillFitWithinScreenIfPlacedAboveTarget
                    ? (int)CalloutTarget.Y - QCalloutLayout.CalloutTriangleHeight
                    : (int)CalloutTarget.EndY);

            // Dimming comes after ShowAtLocation, so the box's window already exists for
            // UpdateViewLayout.
            DimBehindPopupWindow(calloutWindow);

            base.Display();
        }

        /// <summary>
        /// Adds the dim-behind flag to the popup's window so what lies under it darkens by
        /// dimAmount, 0.2 by default on the 0 to 1 scale; a null link or a root view without window
        /// layout parameters makes the method do nothing.
        /// </summary>
        private static void DimBehindPopupWindow(PopupWindow popupWindow, float dimAmount = 0.2f)
        {
            View container = popupWindow?.ContentView?.RootView;
            if (container != null)
            {
                Context context = popupWindow.ContentView.Context;
                if (context != null)
                {
                    // "window" is the window-manager service name, the value of
                    // Context.WindowService.
                    IWindowManager manager = context.GetSystemService("window") as IWindowManager;
                    if (manager != null)
                    {
                        if (container.LayoutParameters is WindowManagerLayoutParams layout)
                        {
                            layout.Flags |= WindowManagerFlags.DimBehind;
                            layout.DimAmount = dimAmount;
                            // The flag and amount take effect only once the changed parameters are
                            // applied to the attached view.
                            manager.UpdateViewLayout(container, layout);
                        }
                    }
                }
            }
        }

        public override void Configure(IDisposable anchor, QCalloutTarget calloutTarget, string content)
        {
            // Rejected before any field is set.
            if (calloutTarget.IsZero)
            {
                throw new QCalloutException("Target size cannot be zero.");
            }

            SetSourceView(GetNativeView(anchor));
            SetSourceRect(calloutTarget);
            // The text goes into the TextView now but is measured only when Display calls
            // UpdateCalloutSize.
            SetTextContent(content);

            QViewPager viewPager = (QViewPager)QContext.ViewPager;

            // Kept in GlobalLayoutListener so Dispose can remove this same instance from the
            // pager's tree observer.
            GlobalLayoutListener = new QGlobalLayoutListener(this);
            viewPager.ViewTreeObserver.AddOnGlobalLayoutListener(GlobalLayoutListener);
        }

        public override void Configure(IDisposable anchor, QCalloutTarget calloutTarget, string content, QCalloutTextRange range)
        {
            Configure(anchor, calloutTarget, content);
            // TextRange is set only after the base Configure succeeds, so a rejected target leaves
            // the old range.
            TextRange = range;
        }

        private void SetTextContent(string textContent)
        {
            content = textContent;
            calloutTextContent.Text = content;
        }

        protected override void UpdateCalloutSize()
        {
            try
            {
                Point deviceScreenSize = new Point(0, 0);
                QAndroidContext.CurrentContext.WindowManager.DefaultDisplay.GetSize(deviceScreenSize);

                // Pixel caps derived from the screen size; the text box never uses more than
                // maxWidth.
                int maxWidth = (int)(deviceScreenSize.X * MAX_CALLOUT_WIDTH_FACTOR);
                int maxHeight = (int)(deviceScreenSize.Y * MAX_CALLOUT_HEIGHT_FACTOR);

                int widthSpec = View.MeasureSpec.MakeMeasureSpec(maxWidth, MeasureSpecMode.AtMost);
                int heightSpec = View.MeasureSpec.MakeMeasureSpec(maxHeight, MeasureSpecMode.AtMost);

                // AtMost lets the text wrap at maxWidth and report its natural height.
                calloutTextContent.Measure(widthSpec, heightSpec);

                int widthMeasurement = calloutTextContent.MeasuredWidth;
                int heightMeasurement = calloutTextContent.MeasuredHeight;

                // An overflowing width becomes maxWidth; otherwise the measured width is raised to
                // MIN_CALLOUT_WIDTH if smaller, so a 400-pixel text under a 900-pixel cap stays
                // 400 unless the minimum is larger.
                int popupWidth =
                    widthMeasurement > maxWidth ? maxWidth : (int)Math.Max(MIN_CALLOUT_WIDTH, widthMeasurement);

                bool makePopupMaxHeight = heightMeasurement > maxHeight;

                // Box height is one triangle height plus the text height, which is maxHeight when
                // the text overflows and otherwise at least MIN_CALLOUT_HEIGHT.
                int popupHeight = QCalloutLayout.CalloutTriangleHeight;
                if (makePopupMaxHeight)
                {
                    popupHeight += maxHeight;
                }
                else
                {
                    popupHeight += (int)Math.Max(MIN_CALLOUT_HEIGHT, heightMeasurement);
                }

                // some weird low-level adjustment here doesn't account for anything above the root app view
                TypedValue tv = new TypedValue();
                // The theme's actionBarSize is converted to pixels and the fixed 72 added; the box
                // placed above must end below this line.
                QAndroidContext.CurrentContext.Theme.ResolveAttribute(Resource.Attribute.actionBarSize, tv, true);
                int actionBarHeight = TypedValue.ComplexToDimensionPixelSize(tv.Data, QAndroidContext.CurrentContext.Resources.DisplayMetrics);
                actionBarHeight += 72;

                // Target Y 800, popupHeight 300 and triangle 20 leave 480, more than an
                // actionBarHeight of 240, so the box goes above; one triangle height is subtracted
                // here in addition to the one inside popupHeight.
                CalloutWillFitWithinScreenIfPlacedAboveTarget = 
                    (CalloutTarget.Y - popupHeight - QCalloutLayout.CalloutTriangleHeight) > actionBarHeight;
                // The arrow layout draws its triangle from this flag, so it is updated together
                // with the position.
                ArrowLayout.CalloutWillFitWithinScreenIfPlacedAboveTarget = CalloutWillFitWithinScreenIfPlacedAboveTarget;

                if (CalloutWillFitWithinScreenIfPlacedAboveTarget)
                {
                    // Above: the box's top sits popupHeight plus one triangle height over the
                    // target's top.
                    calloutRectPoint.Y = (int)(CalloutTarget.Y - popupHeight - QCalloutLayout.CalloutTriangleHeight);
                }
                else
                {
                    calloutRectPoint.Y = (int)(CalloutTarget.EndY + QCalloutLayout.CalloutTriangleHeight);
                }

                // Centred on the target: MiddleX 540 with a width of 400 gives X = 340.
                calloutRectPoint.X = (int) CalloutTarget.MiddleX - popupWidth / 2;

                calloutWindow.Width = popupWidth;
                calloutWindow.Height = popupHeight;
                // The arrow window spans the target's width and is one triangle tall.
                arrowWindow.Width = (int) CalloutTarget.Width;
                arrowWindow.Height = QCalloutLayout.CalloutTriangleHeight;
            }
            catch (NotSupportedException e)
            {
                // NotSupportedException is logged at the default level and anything else as an
                // error; neither escapes, so the windows keep their last size.
                QLog.LogException(this, e);
            }
            catch (Exception e)
            {
                QLog.LogException(this, e, QLogLevel.Error);
            }
        }

        public override void Update()
        {
            // Dispose clears NativeView, so an update arriving after disposal does nothing.
            if (NativeView == null) { return; }

            try
            {
                ScrollToTargetView();
                // Scrolling comes first so UpdateSourceRect reads the target's new on-screen
                // rectangle.
                UpdateSourceRect();

                // The box moves to calloutRectPoint and keeps its current width and height.
                calloutWindow.Update(
                    calloutRectPoint.X, calloutRectPoint.Y, calloutWindow.Width, calloutWindow.Height, true);

                // -1 keeps the arrow's size; true forces the reposition even when the position
                // seems unchanged.
                arrowWindow.Update(
                    (int) CalloutTarget.X, CalloutWillFitWithinScreenIfPlacedAboveTarget
                        ? (int) CalloutTarget.Y - QCalloutLayout.CalloutTriangleHeight
                        : (int) CalloutTarget.EndY, -1, -1, true);

                // Redraws the triangle for the current side.
                ArrowLayout.Invalidate();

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
            // Inflated with a null parent because it becomes the box window's content view.
            calloutLayout = (LinearLayout)LayoutInflater.From(QAndroidContext.CurrentContext).Inflate(Resource.Layout.callout, null);
            calloutLayout.SetBackgroundColor(calloutBackgroundColor);
            calloutTextContent = calloutLayout.FindViewById<TextView>(Resource.Id.callout_text);

            // Outside-touchable with a background drawable set, so a touch outside closes the box
            // through QPopupWindow.Dismiss; Callout is held weakly.
            calloutWindow = new QPopupWindow
            {
                ContentView = calloutLayout,
                Elevation = 2f,
                Focusable = false,
                OutsideTouchable = true,
                AnimationStyle = Android.Resource.Style.AnimationDialog,
                Callout = this
            };
            calloutWindow.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            ArrowLayout = (QCalloutLayout)LayoutInflater.From(QAndroidContext.CurrentContext).Inflate(Resource.Layout.callout_arrow, null);
            ArrowLayout.Initialize(QColor.White);

            arrowWindow = new PopupWindow
            {
                ContentView = ArrowLayout,
                Elevation = 2f,
                Focusable = false,
                AnimationStyle = Android.Resource.Style.AnimationTranslucent
            };
            // Linking the arrow lets the box's Dismiss close it first.
            calloutWindow.ChildPopupWindow = arrowWindow;

            calloutRectPoint = new Point();

            QViewPager viewPager = (QViewPager)QContext.ViewPager;
            if (viewPager == null) { return; }

            // Copying every child and taking the first yields the same view as GetChildAt(0), or
            // null for an empty pager.
            int childCount = viewPager.ChildCount;
            List<View> children = new List<View>(childCount);
            for (int i = 0; i < childCount; i++)
            {
                children.Add(viewPager.GetChildAt(i));
            }

            ScrollView = children.FirstOrDefault() as ScrollView;

            // Without a scroll view or a reading activity no activity events are subscribed.
            if (ScrollView == null) { return; }

            var activity = QAndroidContext.CurrentContext as QDocumentReadingActivity;

            if (activity == null) { return; }

            activity.OnDocumentReadingActivityCleanup += DocumentReadingActivity_OnActivityDisposing;
            activity.OnDocumentReadingActivityPaused += DocumentReadingActivity_OnDocumentReadingActivityPaused;
            activity.OnDocumentReadingActivityInteraction += DocumentReadingActivity_OnDocumentReadingActivityInteraction;
            activity.OnDeviceOrientationChanged += DocumentReadingActivity_OnDeviceOrientationChanged;
        }

        private void DocumentReadingActivity_OnDeviceOrientationChanged(object sender, Orientation e)
        {
            // Only raises the flag; no resizing happens here.
            OrientationIsChanging = true;
        }

        private class QPopupWindow : PopupWindow
        {
            /// <summary>
            /// Weak so this window does not keep the callout alive; set through Callout and cleared
            /// in Dispose.
            /// </summary>
            private WeakReference<QPlainTextCallout> callout;

            public PopupWindow ChildPopupWindow { get; set; }

            public QPlainTextCallout Callout
            {
                get
                {
                    QPlainTextCallout target;
                    callout.TryGetTarget(out target);

                    return target;
                }
                set => callout = new WeakReference<QPlainTextCallout>(value);
            }

            public override void Dismiss()
            {
                // Multi-window mode can only be queried from API 24; below that the flag stays
                // false and dismissal always goes ahead.
                bool applicationIsInMultiWindowModeAndDoesNotHaveFocus = false;

                if ((int)Build.VERSION.SdkInt >= 24)
                {
                    applicationIsInMultiWindowModeAndDoesNotHaveFocus = QAndroidContext.CurrentContext.IsInMultiWindowMode;
                }

                // In multi-window mode a dismissal is ignored while Callout.ApplicationHasFocus is
                // false, so the callout stays up when focus moves to the other window.
                if (applicationIsInMultiWindowModeAndDoesNotHaveFocus && !Callout.ApplicationHasFocus)
                {
                    return;
                }

                // The arrow goes first, then the calling thread sleeps 100 ms before the box
                // itself is dismissed.
                ChildPopupWindow?.Dismiss();

                Thread.Sleep(100);
                
                base.Dismiss();

                // Disposal runs on the thread pool after both windows are closed and releases the
                // callout's windows, views and subscriptions.
                Task.Run(
                    async () =>
                    {
                        Callout.Dispose();
                    }
                );
            }

            protected override void Dispose(bool disposing)
            {
                callout = null;       // release the reference
                ChildPopupWindow = null;

                base.Dispose(disposing);
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Makes Dispose(bool) run its cleanup once, whether it starts from QPopupWindow.Dismiss or
        /// from a direct Dispose call.
        /// </summary>
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Undoes the four subscriptions made in Initialize.
                    if (QAndroidContext.CurrentContext is QDocumentReadingActivity activity)
                    {
                        activity.OnDeviceOrientationChanged -= DocumentReadingActivity_OnDeviceOrientationChanged;
                        activity.OnDocumentReadingActivityCleanup -= DocumentReadingActivity_OnActivityDisposing;
                        activity.OnDocumentReadingActivityPaused -= DocumentReadingActivity_OnDocumentReadingActivityPaused;
                        activity.OnDocumentReadingActivityInteraction -= DocumentReadingActivity_OnDocumentReadingActivityInteraction;
                    }

                    QViewPager calloutWrapperView = (QViewPager) QContext.ViewPager;
                    if (calloutWrapperView != null)
                    {
                        // RemoveOnGlobalLayoutListener exists from API 16; earlier versions only
                        // offer RemoveGlobalOnLayoutListener.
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

                    if (calloutWindow != null)
                    {
                        // Disposing the box window runs QPopupWindow.Dispose, which drops its
                        // callout and child references.
                        calloutWindow.Dispose();
                        calloutWindow = null;
                    }

                    if (arrowWindow != null)
                    {
                        arrowWindow.Dispose();
                        arrowWindow = null;
                    }

                    if (calloutLayout != null)
                    {
                        calloutLayout.Dispose();
                        calloutLayout = null;
                    }

                    if (ArrowLayout != null)
                    {
                        ArrowLayout.Dispose();
                        ArrowLayout = null;
                    }

                    if (calloutTextContent != null)
                    {
                        calloutTextContent.Dispose();
                        calloutTextContent = null;
                    }

                    // Clearing NativeView makes Update return early, and the null windows make
                    // IsVisible false.
                    ScrollView = null;
                    NativeView = null;

                    content = null;
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public override void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}

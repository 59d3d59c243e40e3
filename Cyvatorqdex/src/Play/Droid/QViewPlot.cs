/*
 * Renders a plot on Android inside a custom container that holds title and subtitle text, a
 * texture-backed drawing surface, and the axis label and title views taken from child axis views.
 * InitializePlot builds the grid surface, the titles and the container; AddSubviews adds them, and
 * the container's measure and layout give the grid whatever space titles and axes leave. The
 * drawing surface starts a render thread when its texture becomes available, hooks plot elements
 * to the grid's draw event, and stops the thread when the texture is destroyed or the view is
 * disposed. Touch gestures become normalized pan, tap and zoom calls on the plot, each also queued
 * as an analytics event.
 */
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Views;
using Cyvator.qdex.Core.Bindings;
using static Cyvator.qdex.Core.Views.QViewPlotBase;
using Cyvator.qdex.Play.Droid.Views;

using Unity;
using Unity.Resolution;

using Android.Content;
using Android.Graphics;
using Android.Opengl;
using Android.Util;
using Android.Views;
using System;
using System.Collections.Generic;
using Android.Widget;
using Cyvator.qdex.Core;

namespace Cyvator.qdex.Play.Droid
{
    public class QViewPlot : QViewPlotBase, IQViewGroupAndroid, IQAnalyticsEntity
    {
        /// <summary>
        /// The constructor's model cast with "as", so this is null when the model does not
        /// implement IQModelPlot; QPlotLayout reads its Name for the content description.
        /// </summary>
        private IQModelPlot modelPlot = null;
        private GLView gridView = null;
        private TextView titleView = null;
        private TextView subtitleView = null;
        private TextView xAxisTitleView = null;
        /// <summary>
        /// The axis fields are filled only by AddSubviews from child axis views; QPlotLayout's
        /// measure and layout read all of them.
        /// </summary>
        private QViewAxis.QNativeGridLabels xAxisLabelView = null;
        private TextView yAxisTitleView = null;
        private QViewAxis.QNativeGridLabels yAxisLabelView = null;

        /// <summary>
        /// Hides the base NativeView with a ViewGroup-typed one; InitializeContainer sets both so
        /// code in this class and in the base class works on the same container.
        /// </summary>
        public new ViewGroup NativeView { get; protected set; }

        public override string EntityName
        {
            get { return "Plot"; }
        }

        [InjectionConstructor]
        public QViewPlot(IQPlot model) : base(model)
        {
            this.modelPlot = model as IQModelPlot;
        }

        protected override void InitializePlot()
        {
            InitializeGrid();
            InitializePlotTitles();
            InitializeContainer();
        }

        private void InitializeGrid()
        {
            // The grid receives the plot's plotElements list object, which its GL setup and
            // teardown iterate.
            this.gridView = new GLView(QAndroidContext.CurrentContext, this)
            {
                plotElements = plotElements
            };
        }

        private void InitializePlotTitles()
        {
            this.titleView = new TextView(QAndroidContext.CurrentContext)
            {
                Text = model.Title,
                Gravity = GravityFlags.CenterHorizontal,
                Visibility = GetTextVisibility(model.Title)
            };

            this.subtitleView = new TextView(QAndroidContext.CurrentContext)
            {
                Text = model.Subtitle,
                Gravity = GravityFlags.CenterHorizontal,
                Visibility = GetTextVisibility(model.Subtitle)
            };
            // Subtitle text is sized in pixels at three quarters of the title's size, so a 40 px
            // title gives a 30 px subtitle.
            this.subtitleView.SetTextSize(ComplexUnitType.Px, this.titleView.TextSize * 0.75f);
        }

        private void InitializeContainer()
        {
            QPlotLayout containerView = new QPlotLayout(QAndroidContext.CurrentContext, this);
            this.NativeView = containerView;
            base.NativeView = containerView;
            // With clipping off, children may draw outside their own bounds inside the container.
            this.NativeView.SetClipChildren(false);
        }

        /// <summary>
        /// Adds title, subtitle and grid first, then each axis child's label and title views;
        /// children that are not QViewAxis are skipped, and if two axes share a dimension, both are
        /// added but the fields keep the last one.
        /// </summary>
        protected override void AddSubviews()
        {
            this.NativeView.AddView(this.titleView);
            this.NativeView.AddView(this.subtitleView);
            this.NativeView.AddView(this.gridView);

            foreach (IQView subview in this.Children)
            {
                QViewAxis axisView = subview as QViewAxis;
                if (axisView != null)
                {
                    switch (axisView.Dimension)
                    {
                        case QAxisDimension.X:
                            this.xAxisLabelView = axisView.NativeAxis;
                            this.NativeView.AddView(this.xAxisLabelView);
                            this.xAxisTitleView = axisView.NativeTitle;
                            this.NativeView.AddView(this.xAxisTitleView);
                            break;
                        case QAxisDimension.Y:
                            this.yAxisTitleView = axisView.NativeTitle;
                            this.NativeView.AddView(this.yAxisTitleView);
                            this.yAxisLabelView = axisView.NativeAxis;
                            this.NativeView.AddView(this.yAxisLabelView);
                            break;
                    }
                }
            }
        }

        public override void ApplyStyle()
        {
            base.ApplyStyle();
        }

        /// <summary>
        /// Draws nothing directly: invalidating the grid wakes its render thread, and the null
        /// check covers calls made before InitializeGrid.
        /// </summary>
        public override void Draw(object sender = null, Cyvator.qdex.Core.Bindings.QPlotEventArgs e = null)
        {
            this.gridView?.Invalidate();
        }
        /// <summary>
        /// Empty or null text gives Gone rather than Invisible, so the view takes no space and the
        /// layout's Gone checks skip it.
        /// </summary>
        private ViewStates GetTextVisibility(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return ViewStates.Gone;
            }
            else
            {
                return ViewStates.Visible;
            }
        }

        /// <summary>
        /// Visibility is recomputed after each text update, so a title cleared later collapses and
        /// one set later appears.
        /// </summary>
        protected override void UpdateProperties()
        {
            if (this.titleView != null)
            {
                this.titleView.Text = model.Title;
                this.titleView.Visibility = GetTextVisibility(this.titleView.Text);
            }
            if (this.subtitleView != null)
            {
                this.subtitleView.Text = model.Subtitle;
                this.subtitleView.Visibility = GetTextVisibility(this.subtitleView.Text);
            }
        }

        public void UpdateChildrenWidths()
        {//intentionally empty
        }

        protected override void ApplyConstraints()
        {//intentionally empty
        }

        /// <summary>
        /// Requesting layout makes GLView.OnMeasure run again, and that method reads the parent's
        /// AspectRatio to size the grid.
        /// </summary>
        protected override void ApplyAspectRatio()
        {
            this.gridView?.RequestLayout();
        }

        protected override void ApplyBackgroundColor(QColor color)
        {
            this.NativeView.SetBackgroundColor(color.ToColor());
        }

        protected override void ApplyBorder(QColor color, float thickness)
        {
            this.NativeView.ApplyBorder(color, thickness);
        }

        protected override void Dispose(bool disposing)
        {
            this.NativeView = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// A ViewGroup holding one TextureView; it gets that texture's lifecycle callbacks to start
        /// and stop the render thread, and gets gesture callbacks to drive pan, tap and zoom on the
        /// parent plot.
        /// </summary>
        private class GLView : ViewGroup, TextureView.ISurfaceTextureListener, GestureDetector.IOnGestureListener, ScaleGestureDetector.IOnScaleGestureListener
        {
            private const string sender = "QViewPlot+GLView";
            
            private bool disposed = false;
            /// <summary>
            /// Ensures only the first render thread start forces an initial redraw.
            /// </summary>
            private bool firstDraw = true;

            private QViewPlot parent = null;
            private TextureView textureView = null;
            private QGLRenderThread renderThread = null;
            private Android.Support.V4.View.GestureDetectorCompat gestureDetector = null;
            private ScaleGestureDetector scaleDetector = null;
            /// <summary>
            /// Chosen once in OnScaleBegin and used for every scale step of that pinch.
            /// </summary>
            private Direction scaleDirection;
            /// <summary>
            /// True when the next scroll event begins a new pan; set by OnDown and OnScaleEnd,
            /// cleared after the first scroll.
            /// </summary>
            private bool isStart = false;
            /// <summary>
            /// Normalized start point of the current pan, kept across scroll events until the next
            /// pan begins.
            /// </summary>
            private QCoordinate panStart;
            
            internal List<IQViewPlotElement> plotElements;

            public IQGLViewGrid Grid { get; private set; }

            private IQAnalyticsManager analyticsManager = null;
            /// <summary>
            /// Resolved from the container on first use and cached afterwards.
            /// </summary>
            public IQAnalyticsManager AnalyticsManager
            {
                get
                {
                    if (this.analyticsManager == null)
                    {
                        analyticsManager = QContext.Container.Resolve<IQAnalyticsManager>();
                    }
                    return analyticsManager;
                }
            }

            /// <summary>
            /// Constructor used by the runtime to wrap an existing native view; it leaves parent
            /// and the detectors unset.
            /// </summary>
            public GLView(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base (handle, transfer)
            {
            }

            public GLView(Context context, QViewPlot parent) : base(context)
            {
                if (parent == null)
                {
                    throw new ArgumentNullException(nameof(parent));
                }
                else
                {
                    this.parent = parent;
                    Initialize(context);
                }
            }

            private void Initialize(Context context)
            {
                this.textureView = new TextureView(context);
                // This view receives the surface callbacks, so the texture's availability and
                // destruction start and stop rendering.
                this.textureView.SurfaceTextureListener = this;

                this.SetBackgroundColor(QColor.White.ToColor());
                base.AddView(this.textureView);

                this.gestureDetector = new Android.Support.V4.View.GestureDetectorCompat(context, this);
                // The gesture detector feeds OnDown, OnScroll and OnSingleTapUp; the scale
                // detector feeds the three OnScale callbacks.
                this.scaleDetector = new ScaleGestureDetector(context, this);
            }

            /// <summary>
            /// Resolves the grid once, passing the parent's model as the "model" constructor
            /// parameter; a texture that becomes available again reuses the existing grid and only
            /// refreshes its frame.
            /// </summary>
            private void Initialize()
            {
                if (this.Grid == null)
                {
                    this.Grid = QContext.Container.Resolve<IQGLViewGrid>(new ParameterOverride("model", parent.model));
                }

                UpdateFrame();
            }

            /// <summary>
            /// Does not call the base method: it only releases the render thread's RenderFlag so a
            /// frame is drawn, and does nothing while no thread exists.
            /// </summary>
            public override void Invalidate()
            {
                if (this.renderThread != null)
                    this.renderThread.RenderFlag.Release();
            }

            /// <summary>
            /// Copies the current view size into the grid frame at origin 0,0; a zero or negative
            /// width or height throws QException.
            /// </summary>
            public void UpdateFrame()
            {
                if (this.Grid != null)
                {
                    float width = Width;
                    float height = Height;

                    if (width <= 0)
                        throw new QException($"Frame width should be a positive, non-zero number. Received {width:F2}.");
                    if (height <= 0)
                        throw new QException($"Frame height should be a positive, non-zero number. Received {height:F2}.");

                    this.Grid.Frame = new System.Drawing.RectangleF(0, 0, width, height);
                }
            }

            public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height)
            {
                // The grid must exist before the thread starts, because StartRenderThread passes
                // Grid.Draw to it.
                Initialize();
                StartRenderThread(surface);
            }

            public bool OnSurfaceTextureDestroyed(SurfaceTexture surface)
            {
                // Returning true lets the TextureView release the surface texture after the render
                // thread has been stopped and joined.
                StopRenderThread();
                return true;
            }

            public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
            {
                // The frame is updated before the redraw is requested, so the next frame uses the
                // new size.
                UpdateFrame();
                Invalidate();
                Invalidate();
            }

            public void OnSurfaceTextureUpdated(SurfaceTexture surface)
            {
            }

            /// <summary>
            /// Fits the largest rectangle of the parent's aspect ratio (height over width) into the
            /// offered size; with 1000 by 800 and ratio 0.6 the height becomes 600, and with ratio
            /// 1.0 the 1000 height exceeds 800, so the width becomes 800.
            /// </summary>
            protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
            {
                int width = MeasureSpec.GetSize(widthMeasureSpec);
                int height = MeasureSpec.GetSize(heightMeasureSpec);

                float aspectRatio = this.parent.AspectRatio;
                int adjustedHeight = (int)(aspectRatio * width);
                if (adjustedHeight > height)
                {
                    width = (int)(height / aspectRatio);
                }
                else
                {
                    height = adjustedHeight;
                }

                int childState = 0;
                for (int i = 0; i < this.ChildCount; i++)
                {
                    View child = GetChildAt(i);
                    if (child.Visibility != ViewStates.Gone)
                    {
                        // Each visible child, here the TextureView, is forced to exactly the
                        // fitted size.
                        MeasureChild(child, MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly));
                        childState = CombineMeasuredStates(childState, child.MeasuredState);
                    }
                }

                // Reconciles the fitted size with the parent's measure spec and keeps any
                // size-too-small state the children reported.
                width = ResolveSizeAndState(width, widthMeasureSpec, childState);
                height = ResolveSizeAndState(height, heightMeasureSpec, childState);

                SetMeasuredDimension(width, height);
            }

            protected override void OnLayout(bool changed, int l, int t, int r, int b)
            {
                for (int i = 0; i < this.ChildCount; i++)
                {
                    View child = GetChildAt(i);
                    if (child.Visibility != ViewStates.Gone)
                    {
                        child.Layout(PaddingLeft, PaddingTop, child.MeasuredWidth, child.MeasuredHeight);
                    }
                }
            }

            /// <summary>
            /// Handed to the render thread as its setup step: the grid's GL state first, then each
            /// element's, with each element's Draw subscribed to the grid's OnDraw event.
            /// </summary>
            private void InitializeGL()
            {
                this.Grid.InitializeGL();
                foreach (IQViewPlotElement plotElement in plotElements)
                {
                    plotElement.InitializeGL(this.Grid.TextureManager);
                    this.Grid.OnDraw += plotElement.Draw;
                }
            }

            /// <summary>
            /// Tears down in the reverse of InitializeGL's order: elements last to first, each
            /// unsubscribed before its GL state is released, and the grid last.
            /// </summary>
            private void UninitializeGL()
            {
                for (int i = plotElements.Count - 1; i >= 0; i--)
                {
                    this.Grid.OnDraw -= plotElements[i].Draw;
                    plotElements[i].UninitializeGL();
                }
                this.Grid.UninitializeGL();
            }

            private void StartRenderThread(SurfaceTexture surface)
            {
                // The thread receives setup, per-frame drawing and teardown callbacks, all of
                // which use Grid.
                this.renderThread = new QGLRenderThread(surface, InitializeGL, Grid.Draw, UninitializeGL);
                renderThread.Start();
                if (this.firstDraw)
                {
                    this.firstDraw = false;
                    // The first start forces one frame right away, since no Draw call may have
                    // arrived yet.
                    Invalidate();
                }
            }

            /// <summary>
            /// Finish marks the thread to stop, and releasing the flag lets a thread waiting on it
            /// resume and exit before Join waits for it; the field is cleared even if Join throws,
            /// which is logged.
            /// </summary>
            private void StopRenderThread()
            {
                if (this.renderThread != null)
                {
                    renderThread.Finish();
                    renderThread.RenderFlag.Release();
                    try
                    {
                        renderThread.Join();
                    }
                    catch (Exception e)
                    {
                        QLog.LogException(this, e);
                    }
                    finally
                    {
                        renderThread = null;
                    }
                }
            }

            /// <summary>
            /// The scale detector sees every event first; the gesture detector gets the event only
            /// while no pinch is in progress, so a pinch does not also pan.
            /// </summary>
            public override bool OnTouchEvent(MotionEvent e)
            {
                bool val = this.scaleDetector.OnTouchEvent(e);
                if (!this.scaleDetector.IsInProgress)
                    val = this.gestureDetector.OnTouchEvent(e);
                return val;
            }

            public bool OnDown(MotionEvent e)
            {
                // In manual mode, ancestors are asked not to intercept this gesture, so scroll
                // containers do not take the drag; returning true keeps the following events of
                // the gesture coming.
                this.RequestDisallowInterceptTouchEvent(parent.Manual);
                isStart = true;
                return true;
            }

            public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                return false;
            }

            public void OnLongPress(MotionEvent e)
            {

            }

            /// <summary>
            /// Panning only works in manual mode; returning false otherwise leaves the scroll
            /// unhandled.
            /// </summary>
            public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                if (!parent.Manual)
                    return false;

                if (isStart)
                {
                    // Coordinates are normalized with y flipped so 0 is the bottom: with height
                    // 400, a touch at y 100 gives 0.75; the pan analytics event is queued once per
                    // pan, on its first scroll.
                    panStart = new QCoordinate(e2.GetX() / Width, (Height - e2.GetY()) / Height);
					AnalyticsManager.Enqueue(
						new Cyvator.qdex.Core.Analytics.QClientAnalyticsEvent
						{
							ModuleId = QContext.CurrentDocument?.LearningModuleId,
							ViewName = Play.Droid.Activities.QDocumentReadingActivity.GetViewName(),
							Action = Cyvator.qdex.Core.Analytics.QAnalyticsEventAction.Pan.ToString(),
							Entity = parent.ModelName
						}
                    );
                }

                QCoordinate panEnd = new QCoordinate(e2.GetX() / Width, (Height - e2.GetY()) / Height);

                // Each step sends the pan from its original start to the current point, flagged as
                // the first step only once.
                QPan pan = new QPan(panStart, panEnd, isStart);
                this.isStart = false;
                parent.DoPan(pan);
                return true;
            }

            public void OnShowPress(MotionEvent e)
            {

            }

            public bool OnSingleTapUp(MotionEvent e)
            {
				AnalyticsManager.Enqueue(
					new Cyvator.qdex.Core.Analytics.QClientAnalyticsEvent
					{
						ModuleId = QContext.CurrentDocument?.LearningModuleId,
						ViewName = Play.Droid.Activities.QDocumentReadingActivity.GetViewName(),
						Action = Cyvator.qdex.Core.Analytics.QAnalyticsEventAction.Tap.ToString(),
						Entity = parent.ModelName
					}
                );
                // Tap position uses the same normalization as panning: x over width, and y flipped
                // so the bottom is 0.
                parent.DoTap(e.GetX() / Width, (Height - e.GetY()) / Height);
                return true;
			}

            public bool OnScale(ScaleGestureDetector detector)
            {
                if (!parent.Manual)
                    return false;

                // Only the axes in scaleDirection are zoomed; the other factor stays 1, and a
                // direction that is neither X, Y nor both does not zoom.
                float scale = detector.ScaleFactor;
                switch (this.scaleDirection)
                {
                    case Direction.X:
                        parent.DoZoom(scale, 1f);
                        break;
                    case Direction.Y:
                        parent.DoZoom(1f, scale);
                        break;
                    case Direction.X | Direction.Y:
                        parent.DoZoom(scale, scale);
                        break;
                    default:
                        break;
                }
                return true;
            }

            public bool OnScaleBegin(ScaleGestureDetector detector)
            {
                if (!parent.Manual)
                    return false;

                // The parent picks the zoom direction from the initial horizontal and vertical
                // finger spans; returning false outside manual mode ends the pinch before any
                // OnScale call.
                scaleDirection = parent.GetZoomDirection(detector.CurrentSpanX, detector.CurrentSpanY);
                return true;
            }

            public void OnScaleEnd(ScaleGestureDetector detector)
            {
				AnalyticsManager.Enqueue(
					new Cyvator.qdex.Core.Analytics.QClientAnalyticsEvent
					{
						ModuleId = QContext.CurrentDocument?.LearningModuleId,
						ViewName = Play.Droid.Activities.QDocumentReadingActivity.GetViewName(),
						Action = Cyvator.qdex.Core.Analytics.QAnalyticsEventAction.Zoom.ToString(),
						Entity = parent.ModelName
					}
				);
                // A scroll after the pinch starts a new pan from its own first point instead of
                // reusing the old start.
                isStart = true;
            }

            /// <summary>
            /// The disposed flag makes a second call a no-op; the render thread, whose teardown
            /// uses Grid, is stopped before Grid is disposed.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (!disposed)
                {
                    if (disposing)
                    {
                        this.StopRenderThread();

                        if (this.Grid != null)
                        {
                            this.Grid.Dispose();
                            this.Grid = null;
                        }
                    }
                    
                    disposed = true;
                    base.Dispose(disposing);
                }
            }
        }

        /// <summary>
        /// Lays out the plot: titles across the top, the y axis title and labels left of the grid,
        /// and the x axis labels and title under it, all read from the parent's fields.
        /// </summary>
        private class QPlotLayout : ViewGroup
        {
            QViewPlot parent;

            public QPlotLayout(Context context, QViewPlot parent) : base(context)
            {
                this.parent = parent;
                ContentDescription = parent.modelPlot.Name;
            }

            public override bool ShouldDelayChildPressedState()
            {//To prevent long press getting picked up as a drag.
                return false;
            }

            /// <summary>
            /// Measures top-down: titles and x axis views use up height, y axis views use up width,
            /// the grid gets what remains, and the axis views are then re-measured to match the
            /// grid's final size.
            /// </summary>
            protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
            {
                TextView titleView = parent.titleView;
                TextView subtitleView = parent.subtitleView;
                GLView gridView = parent.gridView;
                QViewAxis.QNativeGridLabels xAxisLabelView = parent.xAxisLabelView;
                TextView xAxisTitleView = parent.xAxisTitleView;
                QViewAxis.QNativeGridLabels yAxisLabelView = parent.yAxisLabelView;
                TextView yAxisTitleView = parent.yAxisTitleView;

                int parentWidth = MeasureSpec.GetSize(widthMeasureSpec);
                int parentHeight = MeasureSpec.GetSize(heightMeasureSpec);
                MeasureSpecMode widthMode = MeasureSpec.GetMode(widthMeasureSpec);
                MeasureSpecMode heightMode = MeasureSpec.GetMode(heightMeasureSpec);

                int width = 0, height = 0;

                /* Desired width/height is maximum size we want to be displayed at */
                IQDevice device = QContext.Container.Resolve<IQDevice>();
                // Desired size is the screen size times its density, with the height cut to 90
                // percent; a screen of 400 by 800 at density 2 gives 800 by 1440.
                QSize<double> desiredViewSize = device.ScreenSize;
                desiredViewSize.Width *= device.ScreenDensity;
                desiredViewSize.Height *= device.ScreenDensity;
                desiredViewSize.Height *= 0.9f;
                // An unspecified mode or a larger offered size is replaced by the desired size, so
                // the plot never asks for more than that.
                if (parentHeight > desiredViewSize.Height || heightMode == MeasureSpecMode.Unspecified)
                {
                    parentHeight = (int)desiredViewSize.Height;
                }
                if (parentWidth > desiredViewSize.Width || widthMode == MeasureSpecMode.Unspecified)
                {
                    parentWidth = (int)desiredViewSize.Width;
                }

                if (titleView.Visibility != ViewStates.Gone)
                {
					// Each text view gets the full width spec but only the height still left, and
					// its measured height is subtracted from what remains for the grid.
					titleView.Measure(widthMeasureSpec, MeasureSpec.MakeMeasureSpec(parentHeight, MeasureSpecMode.AtMost));
                    parentHeight -= titleView.MeasuredHeight;
                    height += titleView.MeasuredHeight;
                }

                if (subtitleView.Visibility != ViewStates.Gone)
                {
					subtitleView.Measure(widthMeasureSpec, MeasureSpec.MakeMeasureSpec(parentHeight, MeasureSpecMode.AtMost));
                    parentHeight -= subtitleView.MeasuredHeight;
                    height += subtitleView.MeasuredHeight;
                }

                if (xAxisLabelView.Visibility != ViewStates.Gone)
                {
                    xAxisLabelView.Measure(widthMeasureSpec, MeasureSpec.MakeMeasureSpec(parentHeight, MeasureSpecMode.AtMost));
                    parentHeight -= xAxisLabelView.MeasuredHeight;
                    height += xAxisLabelView.MeasuredHeight;
                }

                if (xAxisTitleView.Visibility != ViewStates.Gone)
                {
					xAxisTitleView.Measure(widthMeasureSpec, MeasureSpec.MakeMeasureSpec(parentHeight, MeasureSpecMode.AtMost));
                    parentHeight -= xAxisTitleView.MeasuredHeight;
                    height += xAxisTitleView.MeasuredHeight;
                }

                // The y axis views take width off the grid's share, tracked in remainderWidth and
                // added to the container's own width.
                int remainderWidth = 0;
                if (yAxisTitleView.Visibility != ViewStates.Gone)
                {
					yAxisTitleView.Measure(MeasureSpec.MakeMeasureSpec(parentWidth, MeasureSpecMode.AtMost),
						MeasureSpec.MakeMeasureSpec(parentHeight, MeasureSpecMode.AtMost));
                    remainderWidth += yAxisTitleView.MeasuredWidth;
                    width += yAxisTitleView.MeasuredWidth;
                }

                if (yAxisLabelView.Visibility != ViewStates.Gone)
                {
                    // With no title or subtitle, half a label line height is reserved above the
                    // grid, matching the offset OnLayout applies.
                    if (titleView.Visibility == ViewStates.Gone && subtitleView.Visibility == ViewStates.Gone)
                    {
                        parentHeight -= xAxisLabelView.LineHeight / 2;
                        height += xAxisLabelView.LineHeight / 2;
                    }

					yAxisLabelView.Measure(MeasureSpec.MakeMeasureSpec(parentWidth, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(parentHeight, MeasureSpecMode.AtMost));
                    remainderWidth += yAxisLabelView.MeasuredWidth;
                    width += yAxisLabelView.MeasuredWidth;
                }

                parentWidth -= remainderWidth;

                // The grid is measured at most to the space left; its own OnMeasure then shrinks
                // one side to keep the aspect ratio.
                gridView.Measure(MeasureSpec.MakeMeasureSpec(parentWidth, MeasureSpecMode.AtMost),
                    MeasureSpec.MakeMeasureSpec(parentHeight, MeasureSpecMode.AtMost));

                if (xAxisLabelView.Visibility != ViewStates.Gone)
                {
                    // The x axis views are re-measured to exactly the grid's width, keeping their
                    // earlier height, so they line up with the grid.
                    xAxisLabelView.Measure(MeasureSpec.MakeMeasureSpec(gridView.MeasuredWidth, MeasureSpecMode.Exactly), xAxisLabelView.MeasuredHeightAndState);
                }
                    
                if (xAxisTitleView.Visibility != ViewStates.Gone)
                {
                    xAxisTitleView.Measure(MeasureSpec.MakeMeasureSpec(gridView.MeasuredWidth, MeasureSpecMode.Exactly), xAxisTitleView.MeasuredHeightAndState);
                }

                if (yAxisLabelView.Visibility != ViewStates.Gone)
                {
                    // The y axis views keep their earlier width and are re-measured to exactly the
                    // grid's height.
                    yAxisLabelView.Measure(yAxisLabelView.MeasuredWidthAndState, MeasureSpec.MakeMeasureSpec(gridView.MeasuredHeight, MeasureSpecMode.Exactly));
                }

                if (yAxisTitleView.Visibility != ViewStates.Gone)
                {
                    yAxisTitleView.Measure(yAxisTitleView.MeasuredWidthAndState,
                        MeasureSpec.MakeMeasureSpec(gridView.MeasuredHeight, MeasureSpecMode.Exactly));
                }

                width += gridView.MeasuredWidth;
                height += gridView.MeasuredHeight;

                // An exact spec from the parent overrides the summed size.
                if (widthMode == MeasureSpecMode.Exactly)
                {
                    width = MeasureSpec.GetSize(widthMeasureSpec);
                }

                if (heightMode == MeasureSpecMode.Exactly)
                {
                    height = MeasureSpec.GetSize(heightMeasureSpec);
                }

                SetMeasuredDimension(width, height);
            }

            protected override void OnLayout(bool changed, int l, int t, int r, int b)
            {
                TextView titleView = parent.titleView;
                TextView subtitleView = parent.subtitleView;
                GLView gridView = parent.gridView;
                QViewAxis.QNativeGridLabels xAxisLabelView = parent.xAxisLabelView;
                TextView xAxisTitleView = parent.xAxisTitleView;
                QViewAxis.QNativeGridLabels yAxisLabelView = parent.yAxisLabelView;
                TextView yAxisTitleView = parent.yAxisTitleView;

                // Works inside the padded box, moving layoutArea's edges as each child is placed.
                int left = PaddingLeft;
                int right = r - l - PaddingRight;
                int top = PaddingTop;
                int bottom = b - t - PaddingBottom;

                Rect layoutArea = new Rect(left, top, right, bottom);
                Rect gravityArea = new Rect();

                if (titleView.Visibility != ViewStates.Gone)
                {
                    Gravity.Apply(GravityFlags.Top | GravityFlags.CenterHorizontal, titleView.MeasuredWidth, titleView.MeasuredHeight, layoutArea, gravityArea);
                    titleView.Layout(gravityArea.Left, gravityArea.Top, gravityArea.Right, gravityArea.Bottom);
                    // The next view starts below the one just placed.
                    layoutArea.Top = gravityArea.Bottom;
                }

                if (subtitleView.Visibility != ViewStates.Gone)
                {
                    Gravity.Apply(GravityFlags.Top | GravityFlags.CenterHorizontal, subtitleView.MeasuredWidth, subtitleView.MeasuredHeight, layoutArea, gravityArea);
                    subtitleView.Layout(gravityArea.Left, gravityArea.Top, gravityArea.Right, gravityArea.Bottom);
                    layoutArea.Top = gravityArea.Bottom;
                }

                // Applies the same half-line offset as OnMeasure when y labels show without any
                // title.
                if (yAxisLabelView.Visibility != ViewStates.Gone && titleView.Visibility == ViewStates.Gone && subtitleView.Visibility == ViewStates.Gone)
                {
                    layoutArea.Top += xAxisLabelView.LineHeight / 2;
                }

                // The grid is centered horizontally under the titles.
                Gravity.Apply(GravityFlags.Top | GravityFlags.CenterHorizontal, gridView.MeasuredWidth, gridView.MeasuredHeight, layoutArea, gravityArea);
                
                int yAxisWidth = 0;
                if (yAxisLabelView.Visibility != ViewStates.Gone)
                {
                    yAxisWidth += yAxisLabelView.MeasuredWidth;
                }
                if (yAxisTitleView.Visibility != ViewStates.Gone)
                {
                    yAxisWidth += yAxisTitleView.MeasuredWidth;
                }
                // If centering leaves too little room for the y axis views on the left, the grid
                // is shifted right by the shortfall; with 30 of room and a 50 wide axis it moves
                // 20.
                if (gravityArea.Left < layoutArea.Left + yAxisWidth)
                {
                    gravityArea.Offset(layoutArea.Left + yAxisWidth - gravityArea.Left, 0);
                }

                gridView.Layout(gravityArea.Left, gravityArea.Top, gravityArea.Right, gravityArea.Bottom);
                layoutArea.Bottom = gravityArea.Bottom;

                // The y axis views are placed right to left: labels directly against the grid's
                // left edge, then the title further left, each vertically centered on the grid's
                // height.
                layoutArea.Right = gravityArea.Left;
                if (yAxisLabelView.Visibility != ViewStates.Gone)
                {
                    layoutArea.Left = layoutArea.Right - yAxisLabelView.MeasuredWidth;
                    Gravity.Apply(GravityFlags.CenterVertical | GravityFlags.Right, yAxisLabelView.MeasuredWidth, yAxisLabelView.MeasuredHeight, layoutArea, gravityArea);
                    yAxisLabelView.Layout(gravityArea.Left, gravityArea.Top, gravityArea.Right, gravityArea.Bottom);
                    layoutArea.Right = gravityArea.Left;
                }

                if (yAxisTitleView.Visibility != ViewStates.Gone)
                {
                    layoutArea.Left = layoutArea.Right - yAxisTitleView.MeasuredWidth;
                    Gravity.Apply(GravityFlags.CenterVertical | GravityFlags.Right, yAxisTitleView.MeasuredWidth, yAxisTitleView.MeasuredHeight, layoutArea, gravityArea);
                    yAxisTitleView.Layout(gravityArea.Left, gravityArea.Top, gravityArea.Right, gravityArea.Bottom);
                }

                // The x axis views go below the grid within the grid's own width, labels first and
                // then the title.
                layoutArea.Top = gridView.Bottom;
                layoutArea.Bottom = bottom;
                layoutArea.Left = gridView.Left;
                layoutArea.Right = gridView.Right;
                
                if (xAxisLabelView.Visibility != ViewStates.Gone)
                {
                    Gravity.Apply(GravityFlags.Top | GravityFlags.CenterHorizontal, xAxisLabelView.MeasuredWidth, xAxisLabelView.MeasuredHeight, layoutArea, gravityArea);
                    xAxisLabelView.Layout(gravityArea.Left, gravityArea.Top, gravityArea.Right, gravityArea.Bottom);
                    layoutArea.Top = gravityArea.Bottom;
                }

                if (xAxisTitleView.Visibility != ViewStates.Gone)
                {
                    Gravity.Apply(GravityFlags.Top | GravityFlags.CenterHorizontal, xAxisTitleView.MeasuredWidth, xAxisTitleView.MeasuredHeight, layoutArea, gravityArea);
                    xAxisTitleView.Layout(gravityArea.Left, gravityArea.Top, gravityArea.Right, gravityArea.Bottom);
                }
            }
        }
    }
}

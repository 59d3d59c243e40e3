#region

using Cyvator.qdex.Core.Analytics;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Style;
using System;
using System.Collections.Generic;

using Math = System.Math;
#endregion

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    ///     Base Implementation of an <see cref="IQViewPlot" />
    /// </summary>
    public abstract class QViewPlotBase : QViewGroup, IQViewPlot
    {
        #region Public Constants
        /// <summary>
        /// For example, on a 1000-pixel-tall screen the default limit is 900 pixels.
        /// </summary>
        public const float DefaultMaximumHeightPercentage = 0.9f;  // Fraction of the screen height the plot may take up by default.
        #endregion
        #region Private data

        protected const string entityName = "Plot";
        private Action panAction;
        private QSenderQueue panQueue;
        private Action tapAction;
        private Action zoomAction;
        private float translationX;
        private float translationY;
        private QPan pan;

        /// <summary>
        /// Flags lets a zoom be both X and Y at once, as GetZoomDirection returns for diagonal
        /// input.
        /// </summary>
        [Flags]
        protected enum Direction
        {
            None = 0,
            X = 1,
            Y = 2
        }
        #endregion Private data

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="QViewPlotBase" /> class.
        /// </summary>
        /// <param name="model">Model.</param>
        protected QViewPlotBase(IQPlot model) : base(model)
        {
            this.model = model;
            plotElements = new List<IQViewPlotElement>();
            // Tap and zoom share the translation fields. Each action reads them when it runs, so
            // they must be set first.
            tapAction = () => OnTap?.Invoke(translationX, translationY);
            panAction = () => OnPan?.Invoke(pan);
            zoomAction = () => OnZoom?.Invoke(translationX, translationY);
            // Pan, tap and zoom all use this one queue, which is sized 30.
            panQueue = new QSenderQueue(30);
        }
        #endregion Constructor

        #region Protected Properties
        
        /// <summary>
        /// The QPlot instance.
        /// </summary>
        protected IQPlot model;

        /// <summary>
        /// List of the QPlotElements added to the plot.
        /// </summary>
        protected List<IQViewPlotElement> plotElements;
        #endregion

        #region Abstract Methods

        /// <summary>
        ///     Initializes the plot.
        /// </summary>
        protected abstract void InitializePlot();

        #endregion

        #region Public Methods
        public event System.EventHandler<QPlotEventArgs> OnDraw;

        public float FramesPerSecond => model.FramesPerSecond;

        public float AspectRatio => model.AspectRatio;

        public abstract void Draw(object sender = null, QPlotEventArgs e = null);

        public event QValueChangedHandler<QPan> OnPan;

        public event QValueChangedHandler<float, float> OnTap;

        public event QValueChangedHandler<float, float> OnZoom;

        public string Title => model.Title;
        public string Subtitle => model.Subtitle;

        /// <summary>
        /// Gets the X axis of the plot model.
        /// </summary>
        IQAxis IQPlot.XAxis => model.XAxis;

        /// <summary>
        /// Gets the Y axis of the plot model.
        /// </summary>
        IQAxis IQPlot.YAxis => model.YAxis;


        /// <summary>
        /// Not supported by the plot view.
        /// </summary>
        public void Pan(QPan pan)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not supported by the plot view.
        /// </summary>
        public void Tap(float x, float y)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not supported by the plot view.
        /// </summary>
        public void Zoom(float x, float y)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Helper method to abstract the event firing in platform specific code.
        /// </summary>
        protected void DoTap(float x, float y)
        {
            // The coordinates are stored before raising, because tapAction reads these fields.
            translationX = x;
            translationY = y;
            DoPropertyEvent(tapAction, panQueue, nameof(DoTap));
        }
        /// <summary>
        /// Helper method to abstract the event firing in platform specific code.
        /// </summary>
        protected void DoPan(QPan pan)
        {
            // The pan is stored before raising, because panAction reads it.
            this.pan = pan;
            DoPropertyEvent(panAction, panQueue, nameof(DoPan));
        }
        /// <summary>
        /// Helper method to abstract the event firing in platform specific code.
        /// </summary>
        protected void DoZoom(float x, float y)
        {
            // The coordinates are stored before raising, because zoomAction reads these fields.
            translationX = x;
            translationY = y;
            DoPropertyEvent(zoomAction, panQueue, nameof(DoZoom));

        }

        /// <summary>
        /// Computes the directional tendency of the location.
        /// </summary>
        protected Direction GetZoomDirection(float x, float y)
        {
            Direction direction;
            // When x is zero, y / x would divide by zero, so this case is decided here. If both
            // are zero there is no direction.
            if (x.IsZero())
            {
                if (y.IsZero())
                {
                    direction = Direction.None;
                }
                else
                {
                    direction = Direction.Y;
                }
            }
            else
            {
                // The absolute ratio ignores sign, so all four quadrants classify the same way.
                // For example, (2, 0.5) gives 0.25, which is X. (1, 1) gives 1, which is both X
                // and Y. (1, 3) gives 3, which is Y.
                var zeta = Math.Abs(y / x);
                // Below tan 30°, the gesture is within 30° of horizontal.
                if (zeta < 0.57735026f) // tan(30°)
                {
                    direction = Direction.X;
                }
                else if(zeta > 1.7320508f) // tan(60°)
                {
                    direction = Direction.Y;
                }
                else
                {
                    direction = Direction.X | Direction.Y;
                }
            }
            return direction;
        }
        #endregion Public Methods

        #region IQViewPlot
       
        #region IQPlot 


        /// <summary>
        /// Method that will compute the ranges for the axes
        /// </summary>
        public void ComputeAxesRanges()
        {
            // With no model, this does nothing.
            if (model != null) model.ComputeAxesRanges();
        }

        #endregion
        #region IQTitle

        /// <summary>
        /// Event that will be raised when the Title Text is Changed
        /// </summary>
        public event QValueChangedHandler<string> OnTitleChanged;

        /// <summary>
        /// Handler that will be notified when the title changes
        /// </summary>
        /// <param name="text">The new title.</param>
        public void TitleChanged(string text)
        {
            // The argument is ignored. Only a refresh is requested.
            NeedsUpdate = true;
        }

        /// <summary>
        /// Event that will be raised when the Subtitle Text is Changed
        /// </summary>
        public event QValueChangedHandler<string> OnSubtitleChanged;

        /// <summary>
        /// Handler that will be notified when the the text is changed
        /// </summary>
        /// <param name="text">The new subtitle.</param>
        public void SubtitleChanged(string text)
        {
            NeedsUpdate = true;
        }

        #endregion IQTitle
        #region IQViewExtensions
        /// <summary>
        /// Gets or sets a value indicating whether the plot is to be updated in each draw command
        /// </summary>
        /// <value><c>true</c> if manual; otherwise, <c>false</c>.</value>
        public bool Manual { get => model.Manual; set => model.Manual = value; }

        #endregion IQViewExtensions
        #endregion

        #region IQView


        public override void AddChild(IQView child)
        {
            // Only plot elements are accepted. Any other view type throws instead of being added.
            IQViewPlotElement childView = child as IQViewPlotElement;

            if(childView == null)
            {
                throw new QException($"Child of type {child.GetType()} could not be added because it is not an {nameof(IQViewPlotElement)}");
            }

            // Each element is kept both in Children and in plotElements.
            base.AddChild(childView);

            plotElements.Add(childView);
        }

        public override void Load()
        {
            // The order matters. The native plot is created and checked, children are loaded into
            // it, the axis ranges are computed from them, and only then are subviews added and
            // constrained.
            base.Load();

            InitializePlot();            
            AssertNativeViewNotNull(NativeView);

            if (Children != null)
            {
                foreach (var child in Children)
                {
                    // Children are loaded only after InitializePlot, so the native plot exists
                    // before they attach to it.
                    child.Load(); //This line will initialize any child plot elements.
                }
            }

            // Ranges are computed after the children load, so they reflect all the elements.
            ComputeAxesRanges();
            AddSubviews();
            ApplyConstraints();
        }


        public override void ApplyStyle()
        {
            // The defaults are a white background and a light gray border with zero thickness,
            // which means no visible border unless the style sets one.
            ApplyBackgroundColor(this.Style.GetStyle(QStyleKey.BackgroundColor, QColor.White));
            ApplyBorder(this.Style.GetStyle(QStyleKey.BorderColor, QColor.LightGray), this.Style.GetStyle(QStyleKey.BorderThickness, 0f));
            ApplyAspectRatio();
        }

        // This is defined in the platform specific versions.
        protected abstract void AddSubviews();

        // This is defined in the platform specific versions.
        protected abstract void ApplyConstraints();

        public override void UpdateNativeView()
        {
            model.AcquireReadLock();
            try
            {
                // Style is applied before the properties, and both happen under the model lock.
                if (StyleNeedsUpdate)
                    ApplyStyle();

                UpdateProperties();
            }
            finally
            {
                model.ReleaseReadLock();
            }
        }

        #endregion IQView

        #region Abstract methods

        protected abstract void UpdateProperties();

        protected abstract void ApplyBackgroundColor(QColor color);

        protected abstract void ApplyBorder(QColor color, float thickness);

        protected abstract void ApplyAspectRatio();

        #endregion IQView

        #region Assertions

        /// <summary>
        /// Asserts that the native view is not null.
        /// </summary>
        /// <param name="nativeView">The native view to check.</param>
        protected void AssertNativeViewNotNull(object nativeView)
        {
            if (nativeView == null)
            {
                // Load throws if InitializePlot left the native view null.
                throw new QException($"NativeView {nativeView} should not be null after {nameof(Load)}() is called.");
            }
        }
        #endregion Assertions
    }
}

/*
 * Serves as the base for plot axis views, forwarding axis properties from the IQAxis model. Each
 * native update takes the model's read lock and applies the style if it is dirty. It then maps the
 * Visibility style to the subclass's Show, Hide or Collapse, and lets the subclass refresh its
 * properties. Subclasses supply drawing and those three visibility steps; a title change only
 * marks the view dirty.
 */
using System;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Views
{
    public abstract class QViewAxisBase : QViewGroup, IQViewAxis
    {
        protected const string entityName = "Plot";
        /// <summary>
        /// The same object passed to the base constructor, kept here typed as IQAxis for the axis
        /// members.
        /// </summary>
        protected IQAxis model;

        public QViewAxisBase(IQAxis model) : base(model)
        { 
            this.model = model;
        }

        //
        // Direct methods the subclass must implement
        //

        protected abstract void Show(bool majorGrid);
        protected abstract void Hide(bool majorGrid);
        protected abstract void Collapse();

        protected abstract void UpdateProperties();

        public abstract void Draw(object sender, EventArgs e);

        //
        // Style update for axes
        //

        private void UpdateAxisVisibility(QVisibility visibility, bool showMajorGrid)
        {
            // Visibility values other than the three listed do nothing.
            switch (visibility)
            {
                case QVisibility.Visible:
                    Show(showMajorGrid);
                    break;
                case QVisibility.Hidden:
                    Hide(showMajorGrid);
                    break;
                case QVisibility.Collapsed:
                    Collapse();
                    break;
                default:
                    break;
            }
        }

        private void ApplyGrid(bool showMajorGrid, bool showMinorGrid)
        {
            // Falls back to Visible when the style has no entry, so an unstyled axis is shown on
            // every update.
            var visibility = Style.GetStyle(QStyleKey.Visibility, QVisibility.Visible);
            UpdateAxisVisibility(visibility, showMajorGrid);
        }

        //
        // Style allow modify visibility
        //
        protected override void UpdateVisibility()
        {
            // Replaces the helper-based base version and acts only when the style defines
            // Visibility.
            QVisibility visibility;
            if (Style.TryGetStyle<QVisibility>(QStyleKey.Visibility, out visibility))
            {
                UpdateAxisVisibility(visibility, model.DisplayMajorGridLines);
            }
        }

        /// <summary>
        /// Picks a multiple of 3 not above the base-10 exponent of the larger magnitude. For
        /// example, min -0.002 and max 45000 give log10 of about 4.65, floored to 4, giving 3. A
        /// value of 0.005 gives -3 and floors to -3. When both bounds are zero the result is 0,
        /// avoiding Log10(0).
        /// </summary>
        protected static int GetCommonEngineeringExponent(double min, double max)
        {
            double maxAbsolute = System.Math.Max(System.Math.Abs(min), System.Math.Abs(max));
            double maxLogarithm = maxAbsolute == 0.0 ? 0.0 : System.Math.Floor(System.Math.Log10(maxAbsolute));
            return 3 * (int)System.Math.Floor(maxLogarithm / 3.0);
        }

        //
        // QViewBase Overrides (ideally, axis should not inherit a learner view)
        //

        public override void ApplyStyle()
        {

        }

        /// <summary>
        /// The read lock covers style, visibility and property updates together, and the finally
        /// block releases it even if a subclass step throws.
        /// </summary>
        public override void UpdateNativeView()
        {
            model.AcquireReadLock();
            try
            {
                if (StyleNeedsUpdate)
                {
                    ApplyStyle();
                }

                ApplyGrid(model.DisplayMajorGridLines, model.DisplayMinorGridLines);

                UpdateProperties();
            }
            finally
            {
                model.ReleaseReadLock();
            }
        }

        //
        // Decorator pattern (QIAxis)
        //

        public QAxisDimension Dimension => model.Dimension;

        public bool DisplayMajorGridLines => model.DisplayMajorGridLines;

        public bool DisplayMinorGridLines => model.DisplayMinorGridLines;

        // Decorator pattern (QITitle)
        public string Title => model.Title;

        public event QValueChangedHandler<string> OnTitleChanged;

        /// <summary>
        /// The argument is not stored; the next update reads Title from the model.
        /// </summary>
        public void TitleChanged(string text)
        {
            NeedsUpdate = true;
        }

        //
        // Decorator pattern (QIPlotElement)
        //

        public void InitializeGL(IQViewTextureManager textureManager)
        {

        }

        public void UninitializeGL()
        {

        }

        protected interface IQNativeTitle
        {
            string Text { get; set; }
        }
    }
}

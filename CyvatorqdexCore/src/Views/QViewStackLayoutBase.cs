/*
 * Base for a view that stacks its children along an orientation taken from an IQStackLayout model.
 * Load runs the base load, then the subclass's Initialize and LoadChildren, in that order. An
 * orientation change notice sets NeedsUpdate. UpdateNativeView then lays out the children again
 * using the resolved orientation and reapplies style when it is stale. GetOrientation turns the
 * model's Auto setting into Horizontal or Vertical based on the device, while GetRawOrientation
 * returns the model's setting unchanged.
 */
#region

using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Style;

#endregion

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    ///     Base Implementation for an <see cref="IQViewStackLayout" />
    /// </summary>
    public abstract class QViewStackLayoutBase : QViewGroup, IQViewStackLayout
    {
        #region Private data
        private IQStackLayout stackModel;

        #endregion Private data
        #region Abstract methods

        protected abstract void Initialize();

        protected abstract void LoadChildren();

        protected abstract void LayoutChildren(QLayout.Orientation orientation);

        protected abstract void ApplyBackgroundColor(Style.QColor color);
        #endregion 

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="QViewStackLayoutBase" /> class.
        /// </summary>
        /// <param name="model">Model.</param>
        public QViewStackLayoutBase(IQStackLayout model) : base(model)
        {
            OnOrientationChanged = null;
            stackModel = model;
        }
        #endregion Constructor

        #region IQView

        public override void ApplyStyle()
        {
            // Transparent is the fallback when the style sets no background color.
            ApplyBackgroundColor(this.Style.GetStyle(QStyleKey.BackgroundColor, QColor.Transparent));
        }


        public override void Load()
        {
            base.Load();
            Initialize();
            LoadChildren();
        }

        public override void UpdateNativeView()
        {
            if (NeedsUpdate)
            {
                // Layout runs only when flagged, so a style-only update does not rearrange the
                // children.
                LayoutChildren(GetOrientation());
            }

            if (StyleNeedsUpdate)
                ApplyStyle();
        }

        #endregion IQView

        #region IQStackLayout

        public event QValueChangedHandler<QLayout.Orientation> OnOrientationChanged;
        public void OrientationChanged(QLayout.Orientation orientation)
        {
            NeedsUpdate = true;
        }

        public QLayout.Orientation Orientation => throw new System.NotSupportedException($"The {nameof(Orientation)} property for the stack layout view is not supported.");

        protected QLayout.Orientation GetOrientation()
        {
            if(stackModel != null)
            {
                QLayout.Orientation orientation = stackModel.Orientation;
                if(stackModel.Orientation == QLayout.Orientation.Auto)
                {
                    // Example: Auto on a phone held in portrait gives Vertical. On a tablet it
                    // gives Horizontal whatever the device orientation, and on a phone in
                    // landscape it also gives Horizontal.
                    if(QContext.Device.IsTablet || QContext.Device.CurrentOrientation == QDeviceOrientation.Landscape)
                    {
                        orientation = QLayout.Orientation.Horizontal;
                    }
                    else
                    {
                        orientation = QLayout.Orientation.Vertical;
                    }
                }
                return orientation;
            }
            // Without a model, as after Dispose clears it, both orientation methods fall back to
            // Vertical.
            return QLayout.Orientation.Vertical;
        }

        protected QLayout.Orientation GetRawOrientation()
        {
            if (stackModel != null)
            {
                return stackModel.Orientation;
            }

            return QLayout.Orientation.Vertical;
        }
        #endregion IQStackLayout

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                // On explicit disposal, drops the subscribers to the orientation event and the
                // model reference.
                OnOrientationChanged = null;
                stackModel = null;
            }

            base.Dispose(disposing);
        }

        #endregion IDisposable
    }
}

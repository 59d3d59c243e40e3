using Cyvator.qdex.Core.Models;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Binding to a layout which stacks sub views either horizontally or vertically.
    /// </summary>
    public interface IQStackLayout : IQBindable, IQStylish, IQConcurrent
    {
        /// <summary>
        /// Returns the orientation of this stack layout.
        /// </summary>
        QLayout.Orientation Orientation { get; }

        /// <summary>
        /// Raised when this stack view has been changed
        /// </summary>
        [QBindingEvent("OrientationChanged", QBindingDirection.ModelToView)]
        event QValueChangedHandler<QLayout.Orientation> OnOrientationChanged;

        /// <summary>
        /// Executed when model's orientation has changed.
        /// </summary>
        /// <param name="orientation">new orientation</param>
        [QBindingDelegate("OrientationChanged")]
        void OrientationChanged(QLayout.Orientation orientation);
    }
}

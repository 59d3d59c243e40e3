using Cyvator.qdex.Core.Models;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// A binding to an <see cref="QImage"/>.
    /// </summary>
    public interface IQImage : IQImageSource
    {
        /// <summary>
        /// Event raised when the image has been tapped.
        /// </summary>
        [QBindingEvent("Tap", QBindingDirection.TwoWay)]
        event QTapHandler OnTap;

        /// <summary>
        /// Executed when the image has been tapped.
        /// </summary>
        [QBindingDelegate("Tap")]
        [QScriptable]
        void Tap();

        /// <summary>
        /// Returns whether the image has the ability to inspect points in it.
        /// </summary>
        bool InspectEnabled { get; }
    }
}

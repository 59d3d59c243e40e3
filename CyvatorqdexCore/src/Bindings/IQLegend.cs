using Cyvator.qdex.Core.Models;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// A legend is used to display a key to a set of plot lines.
    /// </summary>
    public interface IQLegend : IQTitle
    {
        /// <summary>
        /// Returns if the plot should show its legend.
        /// </summary>
        bool Show { get; }

        /// <summary>
        /// The event raised when the plot legend should be toggled on or off.
        /// </summary>
        [QBindingEvent("ShowChanged", QBindingDirection.ModelToView)]
        event QValueChangedHandler<bool> OnShowChanged;

        /// <summary>
        /// Executed when model's show state has been changed.
        /// </summary>
        /// <param name="isShown">new state of the legend</param>
        [QBindingDelegate("ShowChanged")]
        void ShowChanged(bool isShown);
    }
}

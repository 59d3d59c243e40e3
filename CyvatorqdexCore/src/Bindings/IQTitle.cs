using Cyvator.qdex.Core.Models;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Binds to a model with a title.
    /// </summary>
    public interface IQTitle
    {
        /// <summary>
        /// Returns the plot title.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Event fired when the title has been changed.
        /// </summary>
        [QBindingEvent("TitleChanged", QBindingDirection.ModelToView)]
        event QValueChangedHandler<string> OnTitleChanged;

        /// <summary>
        /// Executed when model's title changed.
        /// </summary>
        [QBindingDelegate("TitleChanged")]
        void TitleChanged(string text);
    }
}

using Cyvator.qdex.Core.Models;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Bidirectional Text Binding
    /// </summary>
    public interface IQBidirectionalText
    {
        /// <summary>
        /// Returns the current text.
        /// </summary>
        string Text { get; }

        /// <summary>
        /// Raised when the text value has changed.
        /// </summary>
        [QBindingEvent("TextChanged", QBindingDirection.TwoWay)]
        event QValueChangedHandler<string> OnTextChanged;

        /// <summary>
        /// Executed when model's text changes.
        /// </summary>
        /// <param name="text">The new text to display</param>
        [QBindingDelegate("TextChanged")]
        void TextChanged(string text);
    }
}

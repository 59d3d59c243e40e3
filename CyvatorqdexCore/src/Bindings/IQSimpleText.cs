using Cyvator.qdex.Core.Models;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// A binding to simple text.
    /// </summary>
    public interface IQSimpleText
    {
        /// <summary>
        /// Returns the current text that can be displayed.
        /// </summary>
        string Text { get; }

        /// <summary>
        /// Raised when the text value has changed.
        /// </summary>
        [QBindingEvent("TextChanged", QBindingDirection.ModelToView)]
        event QValueChangedHandler<string> OnTextChanged;

        /// <summary>
        /// Executed when model's text changes.
        /// </summary>
        /// <param name="text">the new text</param>
        [QBindingDelegate("TextChanged")]
        void TextChanged(string text);
    }
}

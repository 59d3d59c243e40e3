using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// A binding to a text input field
    /// </summary>
    public interface IQTextInput : IQBindable, IQStylish, IQConcurrent, IQMultiline, IQBidirectionalText
    {
        /// <summary>
        /// Returns the text to be displayed if there's no text input.
        /// </summary>
        string PlaceholderText { get; }

        /// <summary>
        /// Raised when the placeholder text has changed.
        /// </summary>
        [QBindingEvent("PlaceholderTextChanged", QBindingDirection.ModelToView)]
        event QValueChangedHandler<string> OnPlaceholderTextChanged;

        /// <summary>
        /// Executed when model's placeholder text changed.
        /// </summary>
        /// <param name="placeholder">the new placeholder</param>
        [QBindingDelegate("PlaceholderTextChanged")]
        void PlaceholderTextChanged(string placeholder);

        /// <summary>
        /// Returns if auto spell check should be used.
        /// </summary>
        bool SpellCheck { get; }
    }
}

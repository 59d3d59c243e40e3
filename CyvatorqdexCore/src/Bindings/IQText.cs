using Cyvator.qdex.Core.Models;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Binds to a text entity.
    /// </summary>
    public interface IQText : IQBindable, IQMultiline
    {
        /// <summary>
        /// Returns a string formatted in HTML5.
        /// </summary>
        [QScriptable]
        QFormattedText FullText { get; }

        /// <summary>
        /// Raised when the text has changed
        /// </summary>
        [QBindingEvent("FullTextChanged", QBindingDirection.ModelToView)]
        event QValueChangedHandler<QFormattedText> OnFullTextChanged;

        /// <summary>
        /// Executed when the model's text changes
        /// </summary>
        /// <param name="text">the new text</param>
        [QBindingDelegate("FullTextChanged")]
        void FullTextChanged(QFormattedText text);
    }
}

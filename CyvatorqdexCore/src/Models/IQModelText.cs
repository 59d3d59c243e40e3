/*
 * Text model that redeclares the multiline, text, pre-text and post-text members with setters.
 * Text and FormattedText are marked QScriptable.
 */
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Scripting;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelText : IQModel, IQText, IQMultiline
    {
        new bool IsMultiline { get; set; }

        [QScriptable]
        new string Text { get; set; }

        [QScriptable]
        new string FormattedText { get; set; }

        /// <summary>
        /// Formatted text, pre-text and post-text setters each accept a string, with
        /// preserveWhitespace defaulting to false. The main text can also be set from a
        /// QFormattedText.
        /// </summary>
        void SetFormattedText(string text, bool preserveWhitespace = false);
        void SetFormattedText(QFormattedText text);

        new QFormattedText PreText { get; set; }
        new QFormattedText PostText { get; set; }

        void SetFormattedPreText(string text, bool preserveWhitespace = false);
        void SetFormattedPostText(string text, bool preserveWhitespace = false);
    }
}

using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Utilities;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Defines a span of text with formatting.  Used by IQFormattedText implementations.
    /// </summary>
    public class QFormattedDynamicSpan
    {
        /// <summary>
        /// Gets the starting position of the span.
        /// </summary>
        public int Start { get; private set; }

        /// <summary>
        /// Gets the length of the span.
        /// </summary>
        public int Length { get; private set; }

        /// <summary>
        /// Gets the formatting of the span.
        /// </summary>
        public QFormatting Formatting { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the whitespace in the span is preserved.
        /// </summary>
        public bool PreserveWhitespace { get; private set; }

        /// <summary>
        /// Creates a span with the given formatting.
        /// </summary>
        /// <param name="start">The starting position of the span.</param>
        /// <param name="length">The length of the span.</param>
        /// <param name="formatting">The formatting of the span.</param>
        /// <param name="preserveWhitespace">True if the whitespace in the span is preserved.</param>
        public QFormattedDynamicSpan(int start, int length, QFormatting formatting, bool preserveWhitespace = false)
        {
            Start = start;
            Length = length;
            Formatting = formatting;
            PreserveWhitespace = preserveWhitespace;
        }

        /// <summary>
        /// Gets the text for this span given the supporting model to use.
        /// </summary>
        /// <param name="context">The source context to use if an exception is thrown.</param>
        /// <param name="model">The supporting model.</param>
        /// <returns>The text of this span.</returns>
        public virtual string GetDynamicText(QSourceContext context, IQModel model)
        {
            // The only dynamic spans we support right now are id references
            string[] parts = Formatting.Url.Split(separators, 2);
            // The URL must contain a '#'; text before the first '#' is ignored and everything
            // after it, further '#' characters included, is the referenced id.
            if (parts.Length != 2)
            {
                throw new Parser.QParserException(context, string.Format(CoreResources.InvalidDynamicSpan, Formatting.Url));
            }

            // With Url "ref#q12" the id "q12" is looked up through the model and its reference
            // string becomes the span text.
            return model.GetReferencedModel(context, parts[1]).ReferenceString;
        }

        /// <summary>
        /// Used to split dynamic span URL's into their parts.
        /// </summary>
        private static readonly char[] separators = new char[] { '#' };
    }
}

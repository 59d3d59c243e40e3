namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Defines a span of text with formatting.  Used by IQFormattedText implementations.
    /// </summary>
    public class QFormattedSpan : IQFormattedSpan
    {
        /// <summary>
        /// Creates a span with the given length and formatting.
        /// </summary>
        /// <param name="length">The length of the span.</param>
        /// <param name="formatting">The inline formatting of the span.</param>
        internal QFormattedSpan(int length, QFormatting formatting)
        {
            Length = length;
            Formatting = formatting;
        }

        /// <summary>
        /// Creates a normal span with the given length.
        /// </summary>
        /// <param name="length">The length of the span.</param>
        public QFormattedSpan(int length)
        {
            // Formatting stays at its default value, whose Styles is None, which marks the span as
            // unformatted.
            Length = length;
        }

        /// <summary>
        /// Gets the inline formatting for this span.
        /// </summary>
        public QFormatting Formatting { get; private set; }

        /// <summary>
        /// Gets the length of the span.
        /// </summary>
        public int Length { get; private set; }

        /// <summary>
        /// Copies the span with a new length.
        /// </summary>
        /// <param name="length">The length of the copy.</param>
        /// <returns>A copy of the span with the specified length and identical formatting.</returns>
        public IQFormattedSpan Copy(int length)
        {
            // Only the length changes; formatting is a struct, so the copy gets its own value.
            return new QFormattedSpan(length, Formatting);
        }

        /// <summary>
        /// Merges the span with another span, returning a new span with another well-defined identical formatting.
        /// If the two spans have conflicting formattings, the given span will take precidence.
        /// </summary>
        /// <param name="length">The length of the merge.</param>
        /// <param name="span">The span to merge with.</param>
        /// <returns>A copy of the span with the specified length and a combined formatting from both spans.</returns>
        public IQFormattedSpan Merge(int length, IQFormattedSpan span)
        {
            // The given span's formatting is the argument to QFormatting.Merge, which sets the
            // precedence rules.
            return new QFormattedSpan(length, Formatting.Merge(span.Formatting));
        }

        /// <summary>
        /// Subtracts formatting styles form the span, resulting in a new span with the given length.
        /// </summary>
        /// <param name="length">The length of the result.</param>
        /// <param name="styles">The styles to remove.</param>
        /// <returns>A copy of the span without the specified styles.</returns>
        public IQFormattedSpan Difference(int length, QFormattingStyle styles)
        {
            // Only style flags are cleared; colors, font and URL values stay in the formatting.
            return new QFormattedSpan(length, Formatting.Difference(styles));
        }
    }
}

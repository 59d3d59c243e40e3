/*
 * Declares a run of text sharing one QFormatting, with copy, merge and difference operations that
 * each take a length and return a span.
 */
namespace Cyvator.qdex.Core
{
    public interface IQFormattedSpan
    {
        int Length { get; }

        QFormatting Formatting { get; }

        IQFormattedSpan Copy(int length);

        IQFormattedSpan Merge(int length, IQFormattedSpan span);

        IQFormattedSpan Difference(int length, QFormattingStyle styles);
    }
}

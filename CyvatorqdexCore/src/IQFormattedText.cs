/*
 * Declares text paired with a list of formatted spans. It is edited by appending, inserting,
 * removing or replacing plain or formatted text, and by adding, removing or replacing formatting
 * from a start position, usually over a given length; Remove returns an int.
 */
using System.Collections.Generic;

namespace Cyvator.qdex.Core
{
    public interface IQFormattedText
    {
        string Text { get; }

        IList<IQFormattedSpan> Spans { get; }

        void Append(string text);

        void Append(string text, QFormatting formatting);

        void Append(IQFormattedText text);

        void Insert(int start, string text);

        void Insert(int start, string text, QFormatting formatting);

        void Insert(int start, IQFormattedText text);

        int Remove(int start, int length);

        void Replace(int start, int length, IQFormattedText text);

        void AddFormatting(int start, IQFormattedSpan span);

        void RemoveFormatting(int start, int length, QFormattingStyle formatting);

        void ReplaceFormatting(int start, int length, QFormatting formatting);
    }
}

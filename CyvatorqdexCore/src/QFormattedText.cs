using System;
using System.Collections.Generic;
using System.Text;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Defines formatted text.
    /// </summary>
    public class QFormattedText : IQFormattedText
    {
        /// <summary>
        /// The text to display.
        /// </summary>
        private StringBuilder text;

        /// <summary>
        /// The formatting.
        /// </summary>
        private List<IQFormattedSpan> spans;

        /// <summary>
        /// Gets an empty instance.   This should always be treated as readonly.
        /// </summary>
        public static QFormattedText Empty
        {
            get
            {
                // The shared instance is created lazily without locking, and it can be mutated
                // like any other; callers must not change it.
                if (empty == null)
                {
                    empty = new QFormattedText();
                }

                return empty;
            }
        }

        /// <summary>
        /// The single empty instance used by this class.
        /// </summary>
        private static QFormattedText empty;

        /// <summary>
        /// Creates an empty instance.
        /// </summary>
        public QFormattedText()
        {
            text = new StringBuilder();
            spans = new List<IQFormattedSpan>();
        }

        /// <summary>
        /// Creates a new instance using a single already formatted text string.
        /// </summary>
        /// <param name="text">The text to display.</param>
        /// <param name="formatting">The formatting to use.</param>
        public QFormattedText(string text, QFormatting formatting)
        {
            this.text = new StringBuilder(text);
            spans = new List<IQFormattedSpan>(1);
            // One span covers all of the text; a null text throws at the StringBuilder or Length
            // access.
            spans.Add(new QFormattedSpan(text.Length, formatting));
        }

        /// <summary>
        /// Clones the given instance.
        /// </summary>
        /// <param name="copy">The instance to copy.</param>
        public QFormattedText(QFormattedText copy)
        {
            text = new StringBuilder(copy.text.ToString());
            spans = new List<IQFormattedSpan>(copy.spans.Count);
            // Spans are shared with the source, which is fine because span operations always build
            // new span objects instead of mutating them.
            spans.AddRange(copy.spans);
        }

        /// <summary>
        /// Appends a normal length to the end of the formatted span.
        /// </summary>
        /// <param name="length">The length to append.</param>
        private void AppendUnformattedSpan(int length)
        {
            // Append a span or extend the last category of span.
            int index = spans.Count;
            // Adjacent unformatted runs are merged into one span, so appending "ab" and then "cd"
            // yields one span of length 4.
            if ((index == 0) || (spans[index - 1].Formatting.Styles != QFormattingStyle.None))
            {
                spans.Add(new QFormattedSpan(length));
            }
            else
            {
                IQFormattedSpan end = spans[--index];
                // The span is replaced because span lengths cannot be changed in place.
                spans[index] = new QFormattedSpan(end.Length + length);
            }
        }

        /// <summary>
        /// Appends unformatted text to the end of the formatted string.
        /// </summary>
        /// <param name="text">The text to append.</param>
        public void Append(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            this.text.Append(text);
            AppendUnformattedSpan(text.Length);
        }

        /// <summary>
        /// Appends formatting to the end of the formatted string.
        /// </summary>
        /// <param name="text">The text to append.</param>
        /// <param name="formatting">The formatting to use.</param>
        public void Append(string text, QFormatting formatting)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            this.text.Append(text);
            // Formatted text always gets its own span, even if it equals the previous span's
            // formatting.
            spans.Add(new QFormattedSpan(text.Length, formatting));
        }

        /// <summary>
        /// Inserts unformatted text into the formatted string.
        /// </summary>
        /// <param name="start">The position at which to insert the text.</param>
        /// <param name="text">The text to insert.</param>
        public void Insert(int start, string text)
        {
            if (start < 0 || start > this.text.Length)
            {
                throw new ArgumentOutOfRangeException("start");
            }
            else if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            // Insert the text
            this.text.Insert(start, text);

            // Increase the length of the matching span, or add a new one
            int index, position = 0;
            for (index = 0; index < spans.Count; ++index)
            {
                IQFormattedSpan span = spans[index];
                // At a span boundary, unformatted text joins the following span if that span is
                // plain; otherwise a new plain span goes in front of it.
                if (start == position)
                {
                    if (span.Formatting.Styles == QFormattingStyle.None)
                    {
                        spans[index] = new QFormattedSpan(span.Length + text.Length);
                    }
                    else
                    {
                        spans.Insert(index, new QFormattedSpan(text.Length));
                    }

                    break;
                }
                else if ((start > position) && (start < position + span.Length))
                {
                    if (span.Formatting.Styles == QFormattingStyle.None)
                    {
                        spans[index] = new QFormattedSpan(span.Length + text.Length);
                    }
                    else
                    {
                        // Splitting a formatted span: with a span of 10 and insertion at offset 4,
                        // the result is 4 formatted, the new plain text, then 6 formatted.
                        int preceding = start - position;
                        spans[index] = span.Copy(preceding);
                        spans.Insert(++index, span.Copy(span.Length - preceding));
                        // Inserting at the same index after the tail puts the new span between the
                        // head and the tail.
                        spans.Insert(index, new QFormattedSpan(text.Length));
                    }

                    break;
                }
                else
                {
                    position += span.Length;
                }
            }

            // Add a span if appended and not yet inserted
            if (index == spans.Count)
            {
                // The loop ran past every span, so the position is the end of the text.
                AppendUnformattedSpan(text.Length);
            }
        }

        /// <summary>
        /// Inserts formatted text into the formatted string.
        /// </summary>
        /// <param name="start">The position at which to insert the text.</param>
        /// <param name="text">The text to insert.</param>
        /// <param name="formatting">The formatting to use.</param>
        public void Insert(int start, string text, QFormatting formatting)
        {
            // Insert unformatted text if we have no formatting
            if (formatting.Styles == QFormattingStyle.None)
            {
                // Plain formatting takes the unformatted path, which merges with neighboring plain
                // spans.
                Insert(start, text);
                return;
            }
            else if (start < 0 || start > this.text.Length)
            {
                throw new ArgumentOutOfRangeException("start");
            }
            else if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            // Insert the text
            this.text.Insert(start, text);

            // Add the new span formatting to the text
            int index, position = 0;
            for (index = 0; index < spans.Count; ++index)
            {
                IQFormattedSpan span = spans[index];
                if (start == position)
                {
                    spans.Insert(index, new QFormattedSpan(text.Length, formatting));
                    break;
                }
                else if ((start > position) && (start < position + span.Length))
                {
                    int preceding = start - position;
                    spans[index] = span.Copy(preceding);
                    spans.Insert(++index, span.Copy(span.Length - preceding));
                    spans.Insert(index, new QFormattedSpan(text.Length, formatting));
                    break;
                }
                else
                {
                    position += span.Length;
                }
            }

            // Add a span if appended
            if (index == spans.Count)
            {
                // Reached only when start equals the total text length, that is, an append.
                spans.Add(new QFormattedSpan(text.Length, formatting));
            }
        }

        /// <summary>
        /// Appends formatted text to the end of the formatted string.
        /// </summary>
        /// <param name="text">The text to append.</param>
        public void Append(IQFormattedText text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }
            else
            {
                this.text.Append(text.Text);
                // Incoming spans are added as they are, so neighboring plain spans are not merged.
                spans.AddRange(text.Spans);
            }
        }

        /// <summary>
        /// Inserts formatted text into the formatted string.
        /// </summary>
        /// <param name="start">The position at which to insert the text.</param>
        /// <param name="text">The text to insert.</param>
        public void Insert(int start, IQFormattedText text)
        {
            if (start < 0 || start > this.text.Length)
            {
                throw new ArgumentOutOfRangeException("start");
            }
            else if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            // Insert the spans if found
            int index, position = 0;
            for (index = 0; index < spans.Count; ++index)
            {
                IQFormattedSpan span = spans[index];
                if (start == position)
                {
                    spans.InsertRange(index, text.Spans);
                    break;
                }
                else if ((start > position) && (start < position + span.Length))
                {
                    int preceding = start - position;
                    spans[index] = span.Copy(preceding);
                    spans.Insert(++index, span.Copy(span.Length - preceding));
                    // The inserted spans land between the split head and tail.
                    spans.InsertRange(index, text.Spans);
                    break;
                }
                else
                {
                    position += span.Length;
                }
            }

            // Outside all current spans, just append
            if (index == spans.Count)
            {
                // Append adds the text itself, so the text insert below must not run in this case.
                Append(text);
                return;
            }

            // The text is inserted only after the spans, because the span search measures
            // positions against the existing layout.
            this.text.Insert(start, text.Text);
        }

        /// <summary>
        /// Removes text from the given text string.
        /// </summary>
        /// <param name="start">The starting position from which to remove the text.</param>
        /// <param name="length">The length of the text to remove.</param>
        /// <returns>the span index of the start of the range.</returns>
        public int Remove(int start, int length)
        {
            // Unlike the insert methods, start must fall inside the text, so an empty text always
            // throws.
            if (start < 0 || start >= text.Length)
            {
                throw new ArgumentOutOfRangeException("start");
            }
            else if (length < 0 || start + length > text.Length)
            {
                throw new ArgumentOutOfRangeException("length");
            }
            else if (length == 0)
            {
                return 0;
            }

            // Remove the text
            text.Remove(start, length);

            // Remove all necessary spans
            int index, position = 0;
            for (index = 0; index < spans.Count; )
            {
                IQFormattedSpan span = spans[index];
                // The span overlaps the removed range; preceding and following count the
                // characters kept before and after it.
                if (position + span.Length > start && position < start + length)
                {
                    int preceding = start - position;
                    int following = position + span.Length - (start + length);

                    // Partial or complete formatted span range
                    if (preceding > 0)
                    {
                        if (following > 0)
                        {
                            // The range sits inside one span, so removing 3 from offset 2 of a
                            // 10-length span leaves a head of 2 and a tail of 5.
                            spans[index] = span.Copy(preceding);
                            spans.Insert(++index, span.Copy(following));

                            // Finished
                            break;
                        }
                        else
                        {
                            // The head is kept and the index advances, so the returned index
                            // points past it.
                            spans[index++] = span.Copy(preceding);
                        }
                    }
                    else if (following > 0)
                    {
                        spans[index] = span.Copy(following);

                        // Finished
                        break;
                    }
                    else
                    {
                        // A fully covered span is dropped and the index stays put, so the next
                        // span moves into this slot.
                        spans.RemoveAt(index);
                    }
                }
                else if (position >= start + length)
                {
                    // Finished
                    break;
                }
                else
                {
                    ++index;
                }

                position += span.Length;
            }

            // This is the span index where replacement spans belong; it is 0 when length is 0.
            return index;
        }

        /// <summary>
        /// Replaces text in a string, maintaining the original text's formatting.
        /// </summary>
        /// <param name="start">The starting position from which to replace the text.</param>
        /// <param name="length">The length of the text to replace.</param>
        /// <param name="text">The replacement.</param>
        public void Replace(int start, int length, IQFormattedText text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            // Remove the text and insert the replacement at the original position
            int index = Remove(start, length);
            if (length == 0)
            {
                Insert(start, text);
                return;
            }

            // Text and spans are inserted at the removal point, keeping characters and span
            // lengths in step.
            this.text.Insert(start, text.Text);

            // Combine the formatting
            spans.InsertRange(index, text.Spans);
        }

        /// <summary>
        /// Gets a text string of the formatted text.
        /// </summary>
        public string Text
        {
            get { return text.ToString(); }
        }

        /// <summary>
        /// Gets a read-only copy of the spans forming the formatted text.
        /// </summary>
        public IList<IQFormattedSpan> Spans
        {
            // This is a read-only view of the live list, not a snapshot, so later edits show
            // through it.
            get { return spans.AsReadOnly(); }
        }

        /// <summary>
        /// Adds formatting to the existing text.
        /// </summary>
        /// <param name="start">The starting position at which to add the formatting.</param>
        /// <param name="span">The span containing the formatting to add.</param>
        public void AddFormatting(int start, IQFormattedSpan span)
        {
            if (span == null)
            {
                throw new ArgumentNullException("span");
            }
            else if (start < 0 || start > text.Length)
            {
                throw new ArgumentOutOfRangeException("start");
            }

            // Merge the formatting into place
            int position = 0;
            for (int index = 0; index < spans.Count; )
            {
                IQFormattedSpan current = spans[index];
                // Overlap test against the added span's range [start, start + span.Length).
                if (position + current.Length > start && position < start + span.Length)
                {
                    int preceding = start - position;
                    int following = position + current.Length - (start + span.Length);

                    // Partial or complete formatted span range
                    if (preceding > 0)
                    {
                        spans[index++] = current.Copy(preceding);
                        
                        if (following > 0)
                        {
                            // A span that covers the whole range is split into three: the
                            // untouched head, the merged middle of span.Length and the untouched
                            // tail.
                            spans.Insert(index, current.Merge(span.Length, span));
                            spans.Insert(++index, current.Copy(following));

                            // Finished
                            break;
                        }
                        else
                        {
                            // Only the tail of the current span lies in range, so that tail is
                            // merged and the loop continues into later spans.
                            spans.Insert(index++, current.Merge(current.Length - preceding, span));
                        }
                    }
                    else
                    {
                        if (following > 0)
                        {
                            // The range ends inside this span: the merged head and the untouched
                            // remainder end the loop.
                            spans[index++] = current.Merge(current.Length - following, span);
                            spans.Insert(index, current.Copy(following));

                            // Finished
                            break;
                        }
                        else
                        {
                            spans[index++] = current.Merge(current.Length, span);
                        }
                    }
                }
                else if (position > start + span.Length)
                {
                    // Finished
                    break;
                }
                else
                {
                    ++index;
                }

                // Position advances by the original span's length, so later span boundaries stay
                // measured against the text before the split.
                position += current.Length;
            }
        }

        /// <summary>
        /// Removes some formatting from the existing text.
        /// </summary>
        /// <param name="start">The starting position at which to remove formatting.</param>
        /// <param name="length">The length.</param>
        /// <param name="formatting">The styles to remove.</param>
        public void RemoveFormatting(int start, int length, QFormattingStyle formatting)
        {
            if (start < 0 || start > text.Length)
            {
                throw new ArgumentOutOfRangeException("start");
            }
            else if (length < 0 || start + length > text.Length)
            {
                throw new ArgumentOutOfRangeException("length");
            }
            else if (length == 0 || formatting == QFormattingStyle.None)
            {
                // A zero length or no styles leaves the spans unchanged.
                return;
            }

            // Adjust the formatting
            int position = 0;
            for (int index = 0; index < spans.Count; )
            {
                IQFormattedSpan current = spans[index];
                if (position + current.Length > start && position < start + length)
                {
                    int preceding = start - position;
                    int following = position + current.Length - (start + length);

                    // Partial or complete formatted span range
                    if (preceding > 0)
                    {
                        spans[index++] = current.Copy(preceding);
                        
                        if (following > 0)
                        {
                            // The middle part, length characters long, loses the given styles; the
                            // head and tail keep theirs.
                            spans.Insert(index, current.Difference(length, formatting));
                            spans.Insert(++index, current.Copy(following));

                            // Finished
                            break;
                        }
                        else
                        {
                            spans.Insert(index++, current.Difference(current.Length - preceding, formatting));
                        }
                    }
                    else
                    {
                        if (following > 0)
                        {
                            spans[index++] = current.Difference(current.Length - following, formatting);
                            spans.Insert(index, current.Copy(following));

                            // Finished
                            break;
                        }
                        else
                        {
                            spans[index++] = current.Difference(current.Length, formatting);
                        }
                    }
                }
                else if (position > start + length)
                {
                    // Finished
                    break;
                }
                else
                {
                    ++index;
                }

                position += current.Length;
            }
        }

        /// <summary>
        /// Replaces a chunk of formatting with other formatting.
        /// </summary>
        /// <param name="start">The starting position at which to replace formatting.</param>
        /// <param name="length">The length.</param>
        /// <param name="formatting">The new formatting.</param>
        public void ReplaceFormatting(int start, int length, QFormatting formatting)
        {
            if (start < 0 || start > text.Length)
            {
                throw new ArgumentOutOfRangeException("start");
            }
            else if (length < 0 || start + length > text.Length)
            {
                throw new ArgumentOutOfRangeException("length");
            }
            else if (length == 0)
            {
                return;
            }

            // Adjust the formatting
            int position = 0;
            for (int index = 0; index < spans.Count; )
            {
                IQFormattedSpan current = spans[index];
                if (position + current.Length > start && position < start + length)
                {
                    int preceding = start - position;
                    int following = position + current.Length - (start + length);

                    // Partial or complete formatted span range
                    if (preceding > 0)
                    {
                        spans[index++] = current.Copy(preceding);
                        
                        if (following > 0)
                        {
                            // The replacement formatting replaces the old one entirely, with no
                            // merging.
                            spans.Insert(index, new QFormattedSpan(length, formatting));
                            spans.Insert(++index, current.Copy(following));

                            // Finished
                            break;
                        }
                        else
                        {
                            spans.Insert(index++, new QFormattedSpan(current.Length - preceding, formatting));
                        }
                    }
                    else
                    {
                        if (following > 0)
                        {
                            spans[index++] = new QFormattedSpan(current.Length - following, formatting);
                            spans.Insert(index, current.Copy(following));

                            // Finished
                            break;
                        }
                        else
                        {
                            // A fully covered span takes the new formatting at its own length.
                            spans[index++] = new QFormattedSpan(current.Length, formatting);
                        }
                    }
                }
                else if (position > start + length)
                {
                    // Finished
                    break;
                }
                else
                {
                    ++index;
                }

                position += current.Length;
            }
        }

        /// <summary>
        /// Gets a substring of the formatted text.  The length of the given substring is
        /// preserved, but if the number of characters exceeds the length, only characters up to the length
        /// are included in the substring.
        /// </summary>
        /// <param name="start">The starting position of the substring.</param>
        /// <param name="length">The length of the substring.</param>
        /// <returns>The substring.</returns>
        public QFormattedText Substring(int start, int length)
        {
            if (start < 0)
            {
                throw new ArgumentOutOfRangeException("start");
            }
            else if (length < 0 || start + length > text.Length)
            {
                throw new ArgumentOutOfRangeException("length");
            }

            // Start searching
            int index, position = 0;
            QFormattedText subtext = new QFormattedText();
            string fulltext = text.ToString();
            for (index = 0; index < spans.Count; ++index)
            {
                IQFormattedSpan span = spans[index];
                // Starting at a span boundary needs no partial piece; the loop below copies whole
                // spans.
                if (start == position)
                {
                    break;
                }
                else if (start > position && start < position + span.Length)
                {
                    position += span.Length;
                    // reach is the number of characters from start to the end of this span, capped
                    // at the requested length.
                    int reach = position - start;
                    if (length < reach)
                    {
                        reach = length;
                    }

                    // The partial first piece keeps the formatting of the span it came from.
                    subtext.Append(fulltext.Substring(start, reach), span.Formatting);
                    length -= reach;
                    ++index;
                    break;
                }
                else
                {
                    position += span.Length;
                }
            }

            // Search the following spans
            while (length > 0 && index < spans.Count)
            {
                IQFormattedSpan span = spans[index];
                int include = span.Length;
                if (length < include)
                {
                    include = length;
                }

                // Include formatted text
                subtext.Append(fulltext.Substring(position, include), span.Formatting);

                // Advance
                length -= include;
                // Position advances by the whole span even if only part of it was taken, because
                // the loop ends once length reaches 0.
                position += span.Length;
                ++index;
            }

            return subtext;
        }
    }
}

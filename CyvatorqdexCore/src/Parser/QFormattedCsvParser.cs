/*
 * Splits a QFormattedText into rows and fields, one row for each ReadFields call, using a small
 * state machine that walks the source's Text one character at a time. The read position, line
 * count and column live in the instance, so each call carries on where the previous row stopped.
 * Fields are cut with source.Substring using indices into Text, so each field is itself a
 * QFormattedText. A field may be quoted with either double or single quotes, and malformed input
 * raises FormatException.
 */
using System;
using System.Collections.Generic;

using Cyvator.qdex.Core;

namespace Cyvator.qdex.Core.Parser
{
    public class QFormattedCsvParser
    {
        private enum State
        {
            Normal,     // generic parsing mode
            InQuote,    // inside quoted field
            ParseToDelimiter,	// parsing unquoted field up to delimiter rightmost non-space character
            SkipToDelimiter,	// skipping to the next reachable delimiter
        }

        /// <summary>
        /// Index into source.Text of the next character to read; it is kept across ReadFields calls
        /// and only moves forward.
        /// </summary>
        private int position = 0;
        private QFormattedText source;
        /// <summary>
        /// Each character in these strings is a delimiter on its own, matched with IndexOf; newline
        /// is not a line delimiter by default, so with the defaults a newline only bumps LineNumber
        /// and is then skipped as whitespace.
        /// </summary>
        public string FieldDelimiters = ",\t";
        public string LineDelimiters = ";";
        public bool TrimWhiteSpace = true;
        /// <summary>
        /// Counts the newlines passed so far, starting at zero; a CRLF pair counts once because the
        /// CR step skips the LF that follows it.
        /// </summary>
        public int LineNumber { get; private set; }
        public int Column { get; private set; }

        public QFormattedCsvParser(QFormattedText source)
        {
            this.source = source;
            position = 0;
            FieldDelimiters = ",\t";
            LineDelimiters = ";";
            TrimWhiteSpace = true;
            LineNumber = 0;
            Column = 0;
        }

        public QFormattedText[] ReadFields()
        {
            string text = source.Text;
            List<QFormattedText> substrings = new List<QFormattedText>();
            State state = State.Normal;
            // Holds the opening quote character, so a field opened with ' only closes at ' and any
            // " inside it is kept as text.
            int quoteMark = -1;
            int beginning = 0;
            int end = 0;
            bool done = false;
            char c = '\0';
            while (!done && position < text.Length)
            {
                c = text[position];

                // treat CRLF as LF
                if (c == '\r')
                {
                    if ((position < text.Length - 1) && (text[position + 1] == '\n'))
                        position++;
                    c = '\n';
                }

                if (c == '\n')
                {
                    LineNumber++;
                    Column = 0;
                }

                // A line delimiter ends the row only once something has been read. The break
                // leaves position on the delimiter, so the next call sees an empty row, steps over
                // it and goes on; runs such as ";;" therefore never yield empty rows.
                if (LineDelimiters.IndexOf(c) >= 0)
                {
                    // got to the end of a row
                    if (substrings.Count > 0 || state == State.ParseToDelimiter)
                        break;
                    else
                    {
                        position++;
                        continue;
                    }
                }
                else
                {
                    switch (state)
                    {
                        case State.Normal:
                            {
                                // look for either field delimiters, or the start of a quoted string
                                if (c == '"' || c == '\'')
                                {
                                    quoteMark = c;
                                    state = State.InQuote;
                                    beginning = position + 1;
                                }
                                else if (FieldDelimiters.IndexOf(c) >= 0)
                                {
                                    // A delimiter met in Normal state means the field before it
                                    // was empty, so ",a" yields an empty field and then "a". A
                                    // finished field has already returned the state to Normal, so
                                    // "a," yields only "a" and "a,,b" yields "a", "" and "b".
                                    substrings.Add(new QFormattedText());
                                }
                                else if (!TrimWhiteSpace || !Char.IsWhiteSpace(c))
                                {
                                    state = State.ParseToDelimiter;
                                    beginning = position;
                                    end = position;
                                }
                                break;
                            }
                        case State.InQuote:
                            {
                                if (c == quoteMark)
                                {
                                    // The text between the quotes is taken verbatim, whitespace
                                    // included. There is no escape for a quote, so a quote right
                                    // after the closing one throws in SkipToDelimiter.
                                    substrings.Add(source.Substring(beginning, position - beginning));
                                    state = State.SkipToDelimiter;
                                }
                                break;
                            }
                        case State.ParseToDelimiter:
                            {
                                if (FieldDelimiters.IndexOf(c) >= 0)
                                {
                                    // end holds the last non-whitespace position, so trailing
                                    // blanks are dropped: for "  ab  ," beginning is 2, end is 3
                                    // and the field is "ab".
                                    substrings.Add(source.Substring(beginning, end - beginning + 1));
                                    state = State.Normal;
                                }
                                else if (c == '"' || c == '\'')
                                {
                                    throw new FormatException(CoreResources.QuoteInsideCsvField);
                                }
                                else if (!TrimWhiteSpace || !Char.IsWhiteSpace(c))
                                {
                                    end = position;
                                }
                                break;
                            }
                        case State.SkipToDelimiter:
                            {
                                if (FieldDelimiters.IndexOf(c) >= 0)
                                {
                                    state = State.Normal;
                                }
                                else if (TrimWhiteSpace && Char.IsWhiteSpace(c))
                                {
                                    // skip
                                }
                                else
                                {
                                    throw new FormatException(string.Format(
                                        CoreResources.InvalidCsvDelimiter_Options,
                                        FieldDelimiters.Replace("\t", "\\t")));
                                }
                                break;
                            }
                    }
                    position++;
                    Column++;
                }
            }
            // Reaching the end of the text closes an open unquoted field, but an open quote is an
            // error; once the text is used up, the method returns an empty array.
            if (state == State.InQuote)
            {
                throw new FormatException(CoreResources.MissingEndQuote);
            }
            else if (state == State.ParseToDelimiter)
            {
                substrings.Add(source.Substring(beginning, end - beginning + 1));
            }

            if (c == '\r' && position < text.Length - 1 && text[position + 1] == '\n')
                position++;
            return substrings.ToArray();
        }

    }
}

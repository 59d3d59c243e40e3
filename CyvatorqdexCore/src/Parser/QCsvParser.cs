/*
 * Splits delimited text into one string array per record, reading from a stream, a string or any
 * TextReader. ReadFields pulls lines until one yields at least one field, skips comment lines, and
 * walks each line's characters through the State machine to separate quoted fields, unquoted
 * fields and delimiters. The public Delimiters, CommentTokens and TrimWhiteSpace fields are read
 * on every call, so they can be changed between records. LineNumber and Column hold the position
 * reached, which locates the character behind a FormatException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Cyvator.qdex.Core.Parser
{
    public class QCsvParser
    {
        private TextReader reader;

        public int LineNumber
        {
            get;
            private set;
        }

        /// <summary>
        /// Zero-based index within the current line; when a quote or delimiter error is thrown
        /// mid-line it points at the offending character.
        /// </summary>
        public int Column
        {
            get;
            private set;
        }

        public QCsvParser(Stream stream) : this(new StreamReader(stream))
        {
        }

        public QCsvParser(string text) : this(new StringReader(text))
        {
        }

        public QCsvParser(TextReader reader)
        {
            this.reader = reader;
            // Each character is its own delimiter, so comma, semicolon and tab can all split
            // fields, even mixed within one line.
            this.Delimiters = ",;\t";
            this.CommentTokens = new string[] { "#" };
            this.TrimWhiteSpace = true;
            this.LineNumber = 0;
            this.Column = 0;
        }

        /// <summary>
        /// Returns an empty array once the reader is exhausted. Blank lines, comment lines and
        /// lines of only white space (when trimming) produce no fields and are consumed silently.
        /// Quoted fields never span lines.
        /// </summary>
        public string[] ReadFields()
        {
            var fields = new List<string>();

            // Initialise state
            var state = State.Normal;
            var quoteCharacter = -1;
            var startColumn = 0;

            // For each line
            while (!fields.Any())
            {
                // State is always Normal when another line is read, because every other line
                // ending either added a field, which ends the loop, or threw.
                var line = this.reader.ReadLine();
                if (line == null)
                {
                    break;
                }
                else
                {
                    // Check for comments
                    this.LineNumber++;
                    bool isComment = false;
                    foreach (var token in this.CommentTokens)
                    {
                        // Tokens must match at the first character, so an indented comment marker
                        // is parsed as data.
                        if (line.StartsWith(token))
                        {
                            isComment = true;
                            break;
                        }
                    }
                    if (isComment == false)
                    {
                        for (this.Column = 0; this.Column < line.Length; this.Column++)
                        {
                            // Get the character to process
                            var ch = line[this.Column];
                            switch (state)
                            {
                                case State.Normal:
                                    // Only the same character closes the field, so a field opened
                                    // with a single quote may contain double quotes.
                                    if (ch == '"' || ch == '\'')
                                    {
                                        // Beginning of quoted string
                                        quoteCharacter = ch;
                                        state = State.InQuote;
                                        // The stored text excludes both quotes, and delimiters
                                        // between them are kept as text.
                                        startColumn = this.Column + 1;      // Record start of quoted string
                                    }
                                    else if (this.Delimiters.IndexOf(ch) >= 0)
                                    {
                                        // Add empty field because Excel is setup such that empty cells are not saved
                                        // as empty cells between an adjacent delimeter. Same is true if file is saved
                                        // using Linux terminal applications.
                                        fields.Add(string.Empty);
                                    }
                                    else if (TrimWhiteSpace == false || char.IsWhiteSpace(ch) == false)
                                    {
                                        // Normal text and not white space or we are not gonna trim white space
                                        state = State.ParseToDelimiter;
                                        // Leading white space is skipped only in Normal; once a
                                        // field starts, everything up to the delimiter is kept, so
                                        // " a ,b" gives "a " and "b".
                                        startColumn = this.Column;          // Record start of text field
                                    }
                                    break;

                                case State.InQuote:
                                    if (ch == quoteCharacter)
                                    {
                                        // End of quoted string
                                        fields.Add(line.Substring(startColumn, Column - startColumn));
                                        // Moving to SkipToDelimiter rather than Normal lets the
                                        // delimiter after the quote be consumed without adding an
                                        // empty field.
                                        state = State.SkipToDelimiter;
                                    }
                                    break;

                                case State.ParseToDelimiter:
                                    if (this.Delimiters.IndexOf(ch) >= 0)
                                    {
                                        // Delimiter found
                                        fields.Add(line.Substring(startColumn, Column - startColumn));
                                        // The delimiter ending a field adds nothing, so only a
                                        // second delimiter in a row adds an empty field: "a,,b"
                                        // gives "a", "", "b", and a leading delimiter gives a
                                        // leading empty field, but "a," gives just "a".
                                        state = State.Normal;
                                    }
                                    else if (ch == '"' || ch == '\'')
                                    {
                                        // Found a quote in the middle of field.
                                        throw new FormatException(CoreResources.QuoteInsideCsvField);
                                    }
                                    break;

                                case State.SkipToDelimiter:
                                    if (this.Delimiters.IndexOf(ch) >= 0)
                                    {
                                        // Delimiter found
                                        state = State.Normal;
                                    }
                                    else if (this.TrimWhiteSpace == false || char.IsWhiteSpace(ch) == false)
                                    {
                                        // Between a closing quote and the next delimiter only
                                        // white space, and only when trimming, is accepted; the
                                        // message lists the delimiters with tab written as \t.
                                        throw new FormatException(string.Format(CoreResources.InvalidCsvDelimiter_Options, this.Delimiters.Replace("\t", "\\t")));
                                    }
                                    break;

                                default:
                                    break;
                            }
                        }

                        // Add last field if appropriate (unfinished quotes a problem though)
                        if (state == State.InQuote)
                        {
                            // Unfinished string
                            throw new FormatException(CoreResources.MissingEndQuote);
                        }
                        else if (state == State.ParseToDelimiter)
                        {
                            // Last field is complete
                            fields.Add(line.Substring(startColumn, Column - startColumn));
                        }
                    }
                }
            }
            return fields.ToArray();
        }

        /// <summary>
        /// ReadFields iterates CommentTokens and searches Delimiters directly, so neither may be
        /// null when it runs.
        /// </summary>
        public string[] CommentTokens;
        public string Delimiters;
        public bool TrimWhiteSpace;

        enum State
        {
            Normal,
            InQuote,
            ParseToDelimiter,
            SkipToDelimiter
        }
    }
}

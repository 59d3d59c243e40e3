/*
 * Checks the plain CSV parser and the formatted-text parser that reads inline tables, including
 * how a misplaced quote is reported with its position.
 */
using System;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Parser;
using Xunit;

namespace Cyvatorqdex.Tests
{
    /// <summary>
    /// The CSV parser that reads the data tables of documents.
    /// </summary>
    public class CsvParserTests
    {
        [Fact]
        public void ReadsRecordsSkippingCommentsAndBlankLines()
        {
            // Five lines: a # comment, a header, a record with a space after the comma, a blank
            // line, and a record quoted with single and double quotes and split at a semicolon.
            var parser = new QCsvParser("# time and value\nt,x\n1, 2.5\n\n'a b';\"c,d\"\n");

            Assert.Equal(new[] { "t", "x" }, parser.ReadFields());
            Assert.Equal(new[] { "1", "2.5" }, parser.ReadFields());
            Assert.Equal(new[] { "a b", "c,d" }, parser.ReadFields());
            Assert.Equal(5, parser.LineNumber);
            Assert.Empty(parser.ReadFields());
        }

        [Fact]
        public void InlineTableRowsOfOneUnquotedFieldAreSplitAtTheRowDelimiter()
        {
            var text = new QFormattedText();
            // One unquoted field holding two semicolons yields three rows of one field each.
            text.Append("Force;10;20");
            var parser = new QFormattedCsvParser(text);

            Assert.Equal(new[] { "Force" }, Array.ConvertAll(parser.ReadFields(), f => f.Text));
            Assert.Equal(new[] { "10" }, Array.ConvertAll(parser.ReadFields(), f => f.Text));
            Assert.Equal(new[] { "20" }, Array.ConvertAll(parser.ReadFields(), f => f.Text));
            Assert.Empty(parser.ReadFields());
        }

        [Fact]
        public void QuoteInsideAFieldIsReportedWithItsLineAndColumn()
        {
            var parser = new QCsvParser("1,2\n3,4x\"5\n");
            parser.ReadFields();

            var e = Assert.Throws<FormatException>(() => parser.ReadFields());
            Assert.Equal(CoreResources.QuoteInsideCsvField, e.Message);
            // Also pins the exact text of the resource string.
            Assert.Equal("A quote may only appear inside a quoted field.", e.Message);
            Assert.Equal(2, parser.LineNumber);
            Assert.Equal(4, parser.Column);
        }
    }
}

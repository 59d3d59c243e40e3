using System.Xml;
using Cyvator.qdex.Core.Parser;

namespace Cyvator.qdex.Core.Utilities
{
    /// <summary>
    /// A place in a source file: the file name, the line and the column. A line or column of 0
    /// means that it is not known.
    /// </summary>
    public class QSourceContext
    {
        /// <summary>
        /// Gets or sets the name (or URI) of the source file; null or blank if unknown.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the line number, starting from 1.
        /// </summary>
        public long LineNumber { get; set; }

        /// <summary>
        /// Gets or sets the column, starting from 1.
        /// </summary>
        public int Column { get; set; }

        /// <summary>
        /// Creates a context with no file, line or column.
        /// </summary>
        public QSourceContext()
        { }

        /// <summary>
        /// Creates a context for a whole file.
        /// </summary>
        /// <param name="fileName">The name or URI of the file.</param>
        public QSourceContext(string fileName)
        {
            FileName = fileName;
        }

        /// <summary>
        /// Creates a context for a line of a file.
        /// </summary>
        /// <param name="fileName">The name or URI of the file.</param>
        /// <param name="lineNumber">The line number.</param>
        public QSourceContext(string fileName, long lineNumber)
            : this(fileName)
        {
            LineNumber = lineNumber;
        }

        /// <summary>
        /// Creates a context for a line and column of a file.
        /// </summary>
        /// <param name="fileName">The name or URI of the file.</param>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="column">The column.</param>
        public QSourceContext(string fileName, long lineNumber, int column)
            : this(fileName, lineNumber)
        {
            Column = column;
        }

        /// <summary>
        /// Creates a copy of another context.
        /// </summary>
        /// <param name="context">The context to copy.</param>
        public QSourceContext(QSourceContext context)
            : this(context.FileName, context.LineNumber, context.Column)
        { }

        /// <summary>
        /// Creates a context at the current position of an XML reader. The line and column stay
        /// 0 when the reader keeps no line information.
        /// </summary>
        /// <param name="reader">The XML reader.</param>
        public QSourceContext(XmlReader reader)
            : this(reader.BaseURI)
        {
            var lineInfo = reader as IXmlLineInfo;
            if (lineInfo != null && lineInfo.HasLineInfo())
            {
                LineNumber = lineInfo.LineNumber;
                Column = lineInfo.LinePosition;
            }
        }

        /// <summary>
        /// Creates a context at the current position of a markup reader.
        /// </summary>
        /// <param name="reader">The markup reader.</param>
        public QSourceContext(QXmlReader reader)
            : this(reader.BaseURI, reader.LineNumber, reader.Column)
        { }
    }
}

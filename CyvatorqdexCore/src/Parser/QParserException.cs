using System;
using System.IO;
using System.Xml;

using Cyvator.qdex.Core.Utilities;

namespace Cyvator.qdex.Core.Parser
{
    /// <summary>
    /// Exceptions raised by the parser, contains process exceptions such as a missing module or unsupported value.
    /// </summary>
    public class QParserException : QSourceException
    {
        private string GetBaseMessage(QSourceContext context)
        {
            // The message carries as much location as is known. A column of zero is taken to mean
            // no column is available and is left out.
            if (context == null)
                return CoreResources.ParserError;
            else if (!String.IsNullOrWhiteSpace(context.FileName))
            {
                // Only the file name is shown, not its directory.
                var file = Path.GetFileName(context.FileName);
                if (context.Column == 0)
                    return string.Format(CoreResources.ParserError_File_Line, file, context.LineNumber);
                else
                    return string.Format(CoreResources.ParserError_File_Line_Column, file, context.LineNumber, context.Column);
            }
            else
            {
                if (context.Column == 0)
                    return string.Format(CoreResources.ParserError_Line, context.LineNumber);
                else
                    return string.Format(CoreResources.ParserError_Line_Column, context.LineNumber, context.Column);
            }
        }


        /// <summary>
        /// Create and initialize an instance.
        /// </summary>
        /// <param name="context">The source context in which the error occurred.</param>
        public QParserException(QSourceContext context) : base(context)
        {
            AlertMessage = GetBaseMessage(context);
        }

        /// <summary>
        /// Create and initialize an instance.
        /// </summary>
        /// <param name="context">The source context in which the error occurred.</param>
        /// <param name="message">The exception message.</param>
        public QParserException(QSourceContext context, string message) : base(context, message)
        {
            // AlertMessage is the location prefix followed by the message. The variants with an
            // inner exception append its message as well.
            AlertMessage = GetBaseMessage(context) + " " + message;
        }

        /// <summary>
        /// Create and initialize an instance.
        /// </summary>
        /// <param name="context">The source context in which the error occurred.</param>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        public QParserException(QSourceContext context, string message, Exception innerException) : base(context, message, innerException)
        {
			if (innerException == null)
				AlertMessage = GetBaseMessage(context) + " " + message;
			else
                AlertMessage = GetBaseMessage(context) + " " + message + " " + innerException.Message;
        }

        /// <summary>
        /// Create and initialize an instance.
        /// </summary>
        /// <param name="reader">The XML source that generated the exception.</param>
        public QParserException(XmlReader reader) : base(new QSourceContext(reader))
        {
            AlertMessage = GetBaseMessage(Context);
        }

        /// <summary>
        /// Create and initialize an instance.
        /// </summary>
        /// <param name="reader">The XML source that generated the exception.</param>
        /// <param name="message">The exception message.</param>
        public QParserException(XmlReader reader, string message) : base(new QSourceContext(reader), message)
        {
            AlertMessage = GetBaseMessage(Context) + " " + message;
        }

        /// <summary>
        /// Create and initialize an instance.
        /// </summary>
        /// <param name="reader">The XML source that generated the exception.</param>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        public QParserException(XmlReader reader, string message, Exception innerException) : base(new QSourceContext(reader), message, innerException)
        {
            if (innerException == null)
                AlertMessage = GetBaseMessage(Context) + " " + message;
            else
                AlertMessage = GetBaseMessage(Context) + " " + message + " " + innerException.Message;
        }

        /// <summary>
        /// Create and initialize an instance.
        /// </summary>
        /// <param name="reader">The XML source that generated the exception.</param>
        public QParserException(QXmlReader reader) : base(new QSourceContext(reader))
        {
            AlertMessage = GetBaseMessage(Context);
        }

        /// <summary>
        /// Create and initialize an instance.
        /// </summary>
        /// <param name="reader">The XML source that generated the exception.</param>
        /// <param name="message">The exception message.</param>
        public QParserException(QXmlReader reader, string message) : base(new QSourceContext(reader), message)
        {
            AlertMessage = GetBaseMessage(Context) + " " + message;
        }

        /// <summary>
        /// Create and initialize an instance.
        /// </summary>
        /// <param name="reader">The XML source that generated the exception.</param>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        public QParserException(QXmlReader reader, string message, Exception innerException) : base(new QSourceContext(reader), message, innerException)
        {
            if (innerException == null)
                AlertMessage = GetBaseMessage(Context) + " " + message;
            else
                AlertMessage = GetBaseMessage(Context) + " " + message + " " + innerException.Message;
        }
    }
}

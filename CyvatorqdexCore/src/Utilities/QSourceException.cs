using System;

namespace Cyvator.qdex.Core.Utilities
{
    /// <summary>
    /// Base of the exceptions that point at a place in a source file, such as parser and script
    /// errors. Derived types set <see cref="QException.AlertMessage"/> from the context.
    /// </summary>
    public class QSourceException : QException
    {
        /// <summary>
        /// Gets the place in the source where the error occurred; null if unknown.
        /// </summary>
        public QSourceContext Context
        {
            get;
            private set;
        }

        /// <summary>
        /// Create and initialize an instance.
        /// </summary>
        /// <param name="context">The source context in which the error occurred.</param>
        public QSourceException(QSourceContext context)
            : base()
        {
            Context = context;
        }

        /// <summary>
        /// Create and initialize an instance.
        /// </summary>
        /// <param name="context">The source context in which the error occurred.</param>
        /// <param name="message">The exception message.</param>
        public QSourceException(QSourceContext context, string message)
            : base(message)
        {
            Context = context;
        }

        /// <summary>
        /// Create and initialize an instance.
        /// </summary>
        /// <param name="context">The source context in which the error occurred.</param>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        public QSourceException(QSourceContext context, string message, Exception innerException)
            : base(message, innerException)
        {
            Context = context;
        }
    }
}

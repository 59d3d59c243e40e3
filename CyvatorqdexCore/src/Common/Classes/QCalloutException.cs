using System;
using System.Runtime.Serialization;

namespace Cyvator.qdex.Core.Common.Classes
{
    /// <summary>
    /// Exception related to callouts.
    /// </summary>
    public class QCalloutException : Exception
    {
        /// <inheritdoc/>
        public QCalloutException()
        {
        }

        /// <inheritdoc/>
        protected QCalloutException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <inheritdoc/>
        public QCalloutException(string message) : base(message)
        {
        }

        /// <inheritdoc/>
        public QCalloutException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

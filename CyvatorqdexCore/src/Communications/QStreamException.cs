using System;

namespace Cyvator.qdex.Core.Communications
{
    /// <summary>
    /// Represents an exception around specific errors returned from the stream connecting to the hardware.
    /// Refer to <see cref="QError"/> for a list of possible values.
    /// </summary>
    public class QStreamException : QException
    {
        /// <summary>
        /// Initializes the class stating the error code that originated the exception.
        /// </summary>
        public QStreamException(QError errorCode) : this(errorCode, null)
        {
        }

        /// <summary>
        /// Initializes the class stating the error code that originated the exception and the inner exception.
        /// </summary>
        /// <param name="errorCode">Represents the stream error code.</param>
        /// <param name="innerException">Represents the originating exception.</param>
        public QStreamException(QError errorCode, Exception innerException)
            : base("", innerException, QExceptionSeverity.Error)
        {
        }

        /// <summary>
        /// Initializes the class stating the error message.
        /// </summary>
        public QStreamException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes the class stating the error message and the inner exception.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">The exception inner.</param>
        public QStreamException(string message, Exception innerException)
            : base(message, innerException, QExceptionSeverity.Error)
        {
        }
    }
}

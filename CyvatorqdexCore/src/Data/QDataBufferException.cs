using System;

namespace Cyvator.qdex.Core.Data {
    /// <summary>
    /// Exception raised when error occured with a buffer.
    /// </summary>
    /// <seealso cref="QException" />
    public class QDataBufferException : QException {
        /// <summary>
        /// Initializes a new instance of the <see cref="QDataBufferException"/> class.
        /// </summary>
        public QDataBufferException(string message) : base (message)
            {}
    }

    /// <summary>
    /// Exception raised when data cannot be added to the buffer because it is full already.
    /// </summary>
    /// <seealso cref="QException" />
    public class QDataBufferFullException : QException {
        /// <summary>
        /// Initializes a new instance of the <see cref="QDataBufferFullException"/> class.
        /// </summary>
        public QDataBufferFullException() : base(CoreResources.BufferFullException)
            {}

        /// <summary>
        /// Initializes a new instance of the <see cref="QDataBufferFullException"/> class.
        /// </summary>
        /// <param name="sender"> The sender of this exception.</param>
        public QDataBufferFullException(object sender) : base(sender, CoreResources.BufferFullException)
            { }

        /// <summary>
        /// Initializes a new instance of the <see cref="QDataBufferFullException" /> class.
        /// </summary>
        /// <param name="sender"> The sender of this exception.</param>
        /// <param name="innerException"> The inner exception.</param>
        public QDataBufferFullException(object sender, Exception innerException) : base(sender, CoreResources.BufferFullException, innerException)
            {}
    }
}

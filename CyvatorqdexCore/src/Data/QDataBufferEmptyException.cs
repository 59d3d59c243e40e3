using System;

namespace Cyvator.qdex.Core.Data {
    /// <summary>
    /// Exception raised when trying to get data from an empty buffer.
    /// </summary>
    /// <seealso cref="QException" />
    public class QDataBufferEmptyException : QException {

        /// <summary>
        /// Initializes a new instance of the <see cref="QDataBufferEmptyException"/> class.
        /// </summary>
        public QDataBufferEmptyException() : base(CoreResources.BufferEmptyException)
            {}

        /// <summary>
        /// Initializes a new instance of the <see cref="QDataBufferEmptyException"/> class.
        /// </summary>
        /// <param name="sender"> The sender of this exception.</param>
        public QDataBufferEmptyException(object sender) : base(sender, CoreResources.BufferEmptyException)
            { }

        /// <summary>
        /// Initializes a new instance of the <see cref="QDataBufferEmptyException" /> class.
        /// </summary>
        /// <param name="sender"> The sender of this exception.</param>
        /// <param name="innerException"> The inner exception.</param>
        public QDataBufferEmptyException(object sender, Exception innerException) : base(sender, CoreResources.BufferEmptyException, innerException)
            {}
    }
}

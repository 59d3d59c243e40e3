using System;

namespace Cyvator.qdex.Core.Services
{
    /// <summary>
    /// Default implementation of an <see cref="IQImageClientResponse{T}"/>.
    /// </summary>
    public class QImageClientResponse<T> : IQImageClientResponse<T>
    {
        /// <summary>
        /// Gets the value returned from the image client, if applicable.
        /// </summary>
        public T Value { get; private set; }

        /// <summary>
        /// Return the error reported by the image client.
        /// </summary>
        public Exception Error { get; private set; }

        /// <summary>
        /// The constructor.
        /// </summary>
        public QImageClientResponse(T value, Exception error = null)
        {
            // A null Error does not prove Value is set, and a set Error does not mean Value is
            // null. On some failure paths QImageClient stores a stale path in Value.
            Value = value;
            Error = error;
        }
    }
}

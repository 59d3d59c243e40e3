using System;

namespace Cyvator.qdex.Core.Services
{
    /// <summary>
    /// Default implementation of an <see cref="IQFileUploadClientResponse"/>.
    /// </summary>
    public class QFileUploadClientResponse : IQFileUploadClientResponse
    {
        /// <summary>
        /// Returns an exception object if the request failed.
        /// </summary>
        public Exception Error { get; private set; }

        /// <summary>
        /// Indicates if the request has completed successfully.
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// The constructor.
        /// </summary>
        public QFileUploadClientResponse(bool success, Exception error = null)
        {
            // Success is true only when the error is null, in every path used by
            // QFileUploadClient.
            Success = success;
            Error = error;
        }
    }
}

using System;

namespace Cyvator.qdex.Core.Services
{
    /// <summary>
    /// Default implementation of an <see cref="IQFileDownloadClientResponse"/>.
    /// </summary>
    internal class QFileDownloadClientResponse : IQFileDownloadClientResponse
    {
        /// <summary>
        /// Provides the path to the local file that was downloaded.
        /// </summary>
        public string DownloadPath { get; private set; }        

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
        public QFileDownloadClientResponse(bool success, string downloadPath, Exception error = null)
        {
            // On success the path is set and the error is null. On failure the path is null and
            // the error is set.
            Success = success;
            DownloadPath = downloadPath;
            Error = error;
        }
    }
}

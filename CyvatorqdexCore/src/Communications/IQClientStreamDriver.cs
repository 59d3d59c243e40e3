using System;
using System.Collections.Generic;
using System.Threading;
using Cyvator.qdex.Core.Files;

namespace Cyvator.qdex.Core.Communications
{
    /// <summary>
    /// A generic, but synchronous class for communicating with a network. To be implemented by various protocols / classes (e.g.
    /// TCP, MQTT, File, etc.).
    /// </summary>
    public interface IQClientStreamDriver
    {
        /// <summary>
        /// Describes how this stream may be interacted with (e.g. Read only, write only or read-write).
        /// </summary>
        QFileAccess Access { get; }

        /// <summary>
        /// Attempts a stream connection to the given URI.
        /// </summary>
        /// <param name="uri">The URI to connect to.</param>
        void Connect(Uri uri, CancellationToken token);

        /// <summary>
        /// Creates a listening socket at the given endpoint.
        /// </summary>
        /// <param name="uri">The URI to bind the listening socket to.</param>
        void Listen(Uri uri);

        /// <summary>
        /// Waits for a drive to connect.
        /// </summary>
        /// <returns>The driver.</returns>
        IQClientStreamDriver Accept();

        /// <summary>
        /// Receives data from a stream into the given array of buffers (which will be filled until all buffers are full),
        /// returning the number of bytes received.
        /// </summary>
        /// <param name="bufferList">Buffer to read</param>
        /// <param name="token">Cancellation Token</param>
        /// <returns>The number of bytes read</returns>
        int Read(IList<ArraySegment<byte>> bufferList, CancellationToken token);

        /// <summary>
        /// Writes data from a stream from the given array of buffers (which will be written until all buffers are sent),
        /// returning the number of bytes sent.
        /// </summary>
        int Write(IList<ArraySegment<byte>> bufferList, CancellationToken token);

        /// <summary>
        /// Closes the stream and releases all underlying resources.
        /// </summary>
        void Close();
    }
}

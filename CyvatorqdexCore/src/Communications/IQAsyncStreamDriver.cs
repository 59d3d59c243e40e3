using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cyvator.qdex.Core.Communications
{
    /// <summary>
    /// A generic, but asynchronous class for communicating with a network. To be implemented by various protocols / classes (e.g.
    /// TCP, MQTT, etc.).
    /// </summary>
    public interface IQAsyncStreamDriver
    {
        /// <summary>
        /// Asynchronously attempts a stream connection to the given URI.
        /// </summary>
        /// <exception cref="System.OperationCanceledException">If token is Cancelled before this task is started.</exception>
        /// <exception cref="System.OperationCanceledException">If token is Cancelled.</exception>
        /// <param name="uri">The URI to connect to.</param>
        /// <param name="token">Cancellation Token.</param>
        Task ConnectAsync(Uri uri, CancellationToken token);

        /// <summary>
        /// Creates a listening socket at the given endpoint.
        /// </summary>
        /// <param name="uri">The URI to bind the listening socket to.</param>
        void Listen(Uri uri);

        /// <summary>
        /// Waits for this socket to accept an incoming connection attempt, then returns the connected driver.
        /// </summary>
        /// <returns>The driver.</returns>
        Task<IQAsyncStreamDriver> AcceptAsync();

        /// <summary>
        /// Receives data from a bound socket into the given array of buffers (which will be filled until all buffers are full),
        /// returning the number of bytes received.
        /// </summary>
        Task<int> ReadAsync(IList<ArraySegment<byte>> bufferList, CancellationToken token);

        /// <summary>
        /// Sends data on a connected socket from the given array of buffers (which will be sent in full),
        /// returning the number of bytes sent.
        /// </summary>
        Task<int> WriteAsync(IList<ArraySegment<byte>> bufferList, CancellationToken token);

        /// <summary>
        /// Closes the stream and releases all underlying resources.
        /// </summary>
        void Close();
    }
}

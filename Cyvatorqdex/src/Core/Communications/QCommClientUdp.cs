/*
 * Gives a blocking IPv4 UDP client with the same mechanics as the TCP client: asynchronous socket
 * calls paired with SemaphoreSlim waits, so Connect, Read and Write return only on completion.
 * Connect must run first to create the datagram socket, the per-direction SocketAsyncEventArgs and
 * semaphores, and the CancellationTokenSource that Close cancels. Connecting a datagram socket
 * fixes its default peer, so Read and Write take no address. Close shuts the send side, closes,
 * cancels and disposes; Listen and Accept throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using Cyvator.qdex.Core.Files;

namespace Cyvator.qdex.Core.Communications
{
    public class QCommClientUdp : IQClientStreamDriver
    {
        private Socket socket;
        private SocketAsyncEventArgs readArgs;
        private SocketAsyncEventArgs writeArgs;
        private SemaphoreSlim readSemaphore;
        private SemaphoreSlim writeSemaphore;
        private CancellationTokenSource tokenSource;

        /// <summary>
        /// A null UserToken, as left by Dispose, skips the release. A release that throws, such as
        /// on a disposed semaphore, is logged rather than propagated.
        /// </summary>
        private void SignalCompletion(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                ((SemaphoreSlim)args.UserToken)?.Release();
            }
            catch (Exception ex)
            {
                QLog.Write(this, "Semaphore in SignalCompletion failed being released. " + ex, QLogLevel.Error);
            }
        }

        #region Constructors

        public QCommClientUdp()
        {
        }

        #endregion

        public QFileAccess Access { get { return QFileAccess.ReadWrite; } }

        public void Connect(Uri uri, CancellationToken token)
        {
            readSemaphore = new SemaphoreSlim(0);
            writeSemaphore = new SemaphoreSlim(0);
            tokenSource = new CancellationTokenSource();

            // The connect is run on readArgs, whose semaphore is therefore shared by connect and
            // every receive.
            readArgs = new SocketAsyncEventArgs();
            // The host name is resolved to IPv4 addresses only, in line with the InterNetwork
            // socket.
            readArgs.RemoteEndPoint = new System.Net.DnsEndPoint(uri.Host, uri.Port, AddressFamily.InterNetwork);
            readArgs.UserToken = readSemaphore;
            readArgs.Completed += SignalCompletion;
            writeArgs = new SocketAsyncEventArgs();
            writeArgs.UserToken = writeSemaphore;
            writeArgs.Completed += SignalCompletion;
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            // Lets the caller's token or a Close call end a pending connect wait, which throws
            // OperationCanceledException.
            var cancelLinkedToken = CancellationTokenSource.CreateLinkedTokenSource(tokenSource.Token, token);
            // A synchronous completion returns false and raises no Completed event, so the wait is
            // skipped.
            if (socket.ConnectAsync(readArgs))
            {
                readSemaphore.Wait(cancelLinkedToken.Token);
            }
            cancelLinkedToken.Dispose();
            // Rethrows the resolution or connect failure the socket stored for the name-based
            // endpoint.
            if (readArgs.ConnectByNameError != null)
            {
                throw readArgs.ConnectByNameError;
            }
        }

        public void Listen(Uri uri)
        {
            throw new NotSupportedException();
        }

        public IQClientStreamDriver Accept()
        {
            throw new NotSupportedException();
        }

        public int Read(IList<ArraySegment<byte>> bufferList, CancellationToken token)
        {
            // Each completed receive delivers one datagram, and the count is the number of its
            // bytes placed into the segments.
            readArgs.BufferList = bufferList;
            if (socket.ReceiveAsync(readArgs))
            {
                // Cancelling the token aborts only this wait, by throwing
                // OperationCanceledException.
                readSemaphore.Wait(token);
            }
            if (readArgs.SocketError != SocketError.Success)
            {
                throw new SocketException((int)readArgs.SocketError);
            }
            return readArgs.BytesTransferred;
        }

        public int Write(IList<ArraySegment<byte>> bufferList, CancellationToken token)
        {
            // Each Write sends the segments as one datagram. writeArgs is reused, so Write calls
            // must not overlap.
            writeArgs.BufferList = bufferList;
            if (socket.SendAsync(writeArgs))
            {
                writeSemaphore.Wait(token);
            }
            if (writeArgs.SocketError != SocketError.Success)
            {
                throw new SocketException((int)writeArgs.SocketError);
            }
            return writeArgs.BytesTransferred;
        }

#region IDisposable Support

        public void Close()
        {
            if (socket != null)
            {
                try
                {
                    // Shutdown is attempted only on a connected socket. Failures in any step are
                    // logged and do not stop the cancel and Dispose below.
                    if (socket.Connected)
                        socket.Shutdown(SocketShutdown.Send);
                    QLog.Write(this, "Closing UDP socket", QLogLevel.Information);
                    socket.Close();
                    socket = null;
                }
                catch (Exception ex)
                {
                    QLog.Write(this, "Error occurred closing UDP socket. " + ex, QLogLevel.Error);
                }
            }
            // Must precede Dispose, which disposes tokenSource and would make Cancel throw.
            tokenSource?.Cancel();
            Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nulls each member after disposing it, so repeated calls are harmless. Clearing UserToken
        /// first keeps a late completion from releasing a disposed semaphore.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (socket != null)
                {
                    socket.Dispose();
                    socket = null;
                }

                if (readArgs != null)
                {
                    readArgs.Completed -= SignalCompletion;
                    readArgs.UserToken = null;
                    readArgs.Dispose();
                    readArgs = null;
                }

                if (writeArgs != null)
                {
                    writeArgs.Completed -= SignalCompletion;
                    writeArgs.UserToken = null;
                    writeArgs.Dispose();
                    writeArgs = null;
                }

                if (tokenSource != null)
                {
                    tokenSource.Dispose();
                    tokenSource = null;
                }

                if (readSemaphore != null)
                {
                    readSemaphore.Dispose();
                    readSemaphore = null;
                }

                if (writeSemaphore != null)
                {
                    writeSemaphore.Dispose();
                    writeSemaphore = null;
                }

            }
        }

#endregion

    }

}

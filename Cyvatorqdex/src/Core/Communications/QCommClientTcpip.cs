/*
 * Gives a blocking TCP client over IPv4 by starting the socket's asynchronous calls and waiting on
 * semaphores, so Connect, Read and Write return only once their operation is done. Connect must
 * come first. It builds the socket, one SocketAsyncEventArgs and one zero-count SemaphoreSlim per
 * direction, and a CancellationTokenSource that Close cancels. SignalCompletion releases whichever
 * semaphore an argument object holds in UserToken. Close shuts the send side, closes the socket,
 * cancels and then calls Dispose; Listen and Accept throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Cyvator.qdex.Core.Files;

namespace Cyvator.qdex.Core.Communications
{
    public class QCommClientTcpip : IQClientStreamDriver
    {
        private Socket socket;
        private SocketAsyncEventArgs readArgs;
        private SocketAsyncEventArgs writeArgs;
        private SemaphoreSlim readSemaphore;
        private SemaphoreSlim writeSemaphore;
        private CancellationTokenSource tokenSource;

        /// <summary>
        /// The null-conditional skips the release once Dispose has cleared UserToken. A release on
        /// an already disposed semaphore is caught and logged instead of escaping on the completion
        /// thread.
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

        public QCommClientTcpip()
        {
        }

        #endregion

        public QFileAccess Access { get { return QFileAccess.ReadWrite; } }

        public void Connect(Uri uri, CancellationToken token)
        {
            readSemaphore = new SemaphoreSlim(0);
            writeSemaphore = new SemaphoreSlim(0);
            tokenSource = new CancellationTokenSource();

            // readArgs first carries the connect and is then reused for every receive, so
            // readSemaphore signals both.
            readArgs = new SocketAsyncEventArgs();
            readArgs.RemoteEndPoint = new System.Net.DnsEndPoint(uri.Host, uri.Port, AddressFamily.InterNetwork);
            readArgs.UserToken = readSemaphore;
            readArgs.Completed += SignalCompletion;
            writeArgs = new SocketAsyncEventArgs();
            writeArgs.UserToken = writeSemaphore;
            writeArgs.Completed += SignalCompletion;
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // Either the caller's token or Close, through tokenSource, can end the wait for a
            // pending connect with OperationCanceledException.
            var cancelLinkedToken = CancellationTokenSource.CreateLinkedTokenSource(tokenSource.Token, token);
            // A false return means the connect finished synchronously and Completed will not fire,
            // so waiting here would block forever.
            if (socket.ConnectAsync(readArgs))
            {
                readSemaphore.Wait(cancelLinkedToken.Token);
            }
            cancelLinkedToken.Dispose();
            // Only a failure recorded in ConnectByNameError is raised here, and it is rethrown as
            // the original exception object.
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
            readArgs.BufferList = bufferList;
            // Same pending-or-not rule as in Connect. A result of 0 with Success means the peer
            // has closed its sending side.
            if (socket.ReceiveAsync(readArgs))
            {
                readSemaphore.Wait(token);
            }
            // The native error code travels inside the SocketException.
            if (readArgs.SocketError != SocketError.Success)
            {
                throw new SocketException((int)readArgs.SocketError);
            }
            return readArgs.BytesTransferred;
        }

        public int Write(IList<ArraySegment<byte>> bufferList, CancellationToken token)
        {
            // writeArgs is reused, so Write calls must not overlap.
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
                    // Shutdown runs only when Connected, so a socket that never connected goes
                    // straight to Close. Any exception is logged and the rest of Close still runs.
                    if (socket.Connected)
                        socket.Shutdown(SocketShutdown.Send);
                    QLog.Write(this, "Closing TCP/IP socket", QLogLevel.Information);
                    socket.Close();
                    socket = null;
                }
                catch (Exception ex)
                {
                    QLog.Write(this, "Error occurred closing TCP/IP socket. " + ex, QLogLevel.Error);
                }
            }
            // Cancelled before Dispose because Dispose disposes tokenSource, and cancelling a
            // disposed source would throw ObjectDisposedException.
            tokenSource?.Cancel();
            Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each member is checked for null and nulled after disposal, so a second call does
        /// nothing. UserToken is cleared so a completion racing with teardown finds no semaphore to
        /// release.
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

                // Semaphores go last, after nothing registered through the argument objects can
                // reach them.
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

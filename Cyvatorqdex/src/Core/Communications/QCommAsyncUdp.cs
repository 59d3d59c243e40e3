/*
 * Wraps a connected IPv4 UDP socket in an awaitable API built on SocketAsyncEventArgs.
 * ConnectAsync must run first: it creates the socket, the reusable read and write argument objects
 * and a zero-count SemaphoreSlim for each, and every later call depends on them. Each operation
 * starts the socket call and awaits its semaphore only when the socket reports the operation as
 * pending. A call that finishes at once raises no Completed event, so nothing is awaited then.
 * Close and Dispose tear everything down, and Listen and AcceptAsync throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Cyvator.qdex.Core.Communications
{
    public class QCommAsyncUdp : IQAsyncStreamDriver, IDisposable
    {
        private Socket socket;
        private SemaphoreSlim readSemaphore;
        private SocketAsyncEventArgs readArgs;
        private SemaphoreSlim writeSemaphore;
        private SocketAsyncEventArgs writeArgs;

        public QCommAsyncUdp()
        {
        }

        /// <summary>
        /// UserToken carries the semaphore of the operation that just finished, so one handler
        /// serves connect, read and write alike.
        /// </summary>
        private void SignalCompleted(object sender, SocketAsyncEventArgs args)
        {
            ((SemaphoreSlim)args.UserToken).Release();
        }

        public async Task ConnectAsync(Uri uri, CancellationToken token)
        {
            readSemaphore = new SemaphoreSlim(0);
            writeSemaphore = new SemaphoreSlim(0);

            var connectArgs = new SocketAsyncEventArgs();
            // Pinned to InterNetwork, so the host name resolves only to IPv4 addresses, matching
            // the socket's family.
            connectArgs.RemoteEndPoint = new DnsEndPoint(uri.Host, uri.Port, AddressFamily.InterNetwork);
            connectArgs.UserToken = new SemaphoreSlim(0);
            connectArgs.Completed += SignalCompleted;
            readArgs = new SocketAsyncEventArgs();
            readArgs.UserToken = readSemaphore;
            readArgs.Completed += SignalCompleted;
            writeArgs = new SocketAsyncEventArgs();
            writeArgs.UserToken = writeSemaphore;
            writeArgs.Completed += SignalCompleted;
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // The connect is awaited and a failed result is raised as a SocketException.
            if (socket.ConnectAsync(connectArgs))
            {
                await ((SemaphoreSlim)connectArgs.UserToken).WaitAsync(token);
            }
            if (connectArgs.SocketError != SocketError.Success)
                throw new SocketException((int)connectArgs.SocketError);
        }

        public void Listen(Uri uri)
        {
            throw new NotSupportedException();
        }

        public Task<IQAsyncStreamDriver> AcceptAsync()
        {
            throw new NotSupportedException();
        }

        public async Task<int> ReadAsync(IList<ArraySegment<byte>> bufferList, CancellationToken token)
        {
            // readArgs is reused, so only one ReadAsync may be outstanding at a time, because a
            // SocketAsyncEventArgs cannot carry two operations at once.
            readArgs.BufferList = bufferList;
            if (socket.ReceiveAsync(readArgs))
            {
                await readSemaphore.WaitAsync(token);
            }
            // On a datagram socket this is the size of the one datagram received, laid across the
            // segments in order.
            return readArgs.BytesTransferred;
        }

        public async Task<int> WriteAsync(IList<ArraySegment<byte>> bufferList, CancellationToken token)
        {
            writeArgs.BufferList = bufferList;
            if (socket.SendAsync(writeArgs))
            {
                await writeSemaphore.WaitAsync(token);
            }
            return writeArgs.BytesTransferred;
        }

        public void Close()
        {
            if (socket != null)
            {
                try
                {
                    if (socket.Connected)
                    {
                        // Sends a zero-length datagram to the connected peer before shutdown. The
                        // empty catch below means any failure here is ignored and Dispose still
                        // runs.
                        socket.Send(new byte[1], 0, SocketFlags.None);
                        socket.Shutdown(SocketShutdown.Both);
                        socket.Close();
                    }
                }
                catch (Exception)
                {
                }
            }
            Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                socket?.Dispose();
                socket = null;
                // Handlers are detached before the argument objects and semaphores are disposed,
                // so a late completion no longer reaches SignalCompleted and a disposed semaphore.
                if (writeArgs != null)
                    writeArgs.Completed -= SignalCompleted;
                if (readArgs != null)
                    readArgs.Completed -= SignalCompleted;
                writeArgs?.Dispose();
                writeArgs = null;
                readArgs?.Dispose();
                readArgs = null;
                writeSemaphore?.Dispose();
                writeSemaphore = null;
                readSemaphore?.Dispose();
                readSemaphore = null;
            }
        }
    }
}

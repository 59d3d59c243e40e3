/*
 * Wraps a TCP socket in task-based connect, read and write calls built on SocketAsyncEventArgs.
 * Each direction owns one event-args object paired with a semaphore that starts at zero. The
 * shared Completed handler releases the semaphore stored in the args' UserToken, which resumes the
 * awaiting method. When a socket call finishes synchronously no Completed event fires, so the
 * method skips the wait and reads the result straight from the args. ConnectAsync must run first
 * because it creates every field, and Close shuts the socket down and then disposes all of them.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Communications {
  public partial class QCommAsyncTcpip : IQAsyncStreamDriver, IDisposable {
    private Socket socket;

    /// <summary>
    /// Released once for each pending read or connect that completes, so each WaitAsync matches
    /// exactly one operation; connect borrows the read pair.
    /// </summary>
    private SemaphoreSlim readSemaphore;
    private SocketAsyncEventArgs readArgs;

    private SemaphoreSlim writeSemaphore;
    private SocketAsyncEventArgs writeArgs;

    public QCommAsyncTcpip() {}

    /// <summary>
    /// One handler serves both args; UserToken carries the matching semaphore, so one Release wakes
    /// only the waiter for that direction.
    /// </summary>
    private void SignalCompleted(object sender, SocketAsyncEventArgs args) {
      ((SemaphoreSlim)args.UserToken).Release();
    }

    public async Task ConnectAsync(Uri uri, CancellationToken token) {
      this.readSemaphore = new SemaphoreSlim(0);
      this.writeSemaphore = new SemaphoreSlim(0);

      this.readArgs = new SocketAsyncEventArgs();
      // The target is set on the read args because Socket.ConnectAsync takes its remote end point
      // from the args passed to it; InterNetwork restricts resolution to IPv4 to match the socket.
      this.readArgs.RemoteEndPoint = new DnsEndPoint(uri.Host, uri.Port, AddressFamily.InterNetwork);
      this.readArgs.UserToken = this.readSemaphore;
      this.readArgs.Completed += this.SignalCompleted;

      this.writeArgs = new SocketAsyncEventArgs();
      this.writeArgs.UserToken = this.writeSemaphore;
      this.writeArgs.Completed += this.SignalCompleted;

      this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

      // True means the operation is pending and Completed will fire later; false means it already
      // finished and nothing will release the semaphore, so waiting would hang.
      if (this.socket.ConnectAsync(this.readArgs)) {
        await this.readSemaphore.WaitAsync(token);
      }

      // Handle error cases
      if(readArgs.ConnectByNameError != null) {
        // A connect through a DnsEndPoint reports a name-based failure in ConnectByNameError,
        // which is thrown as is.
        throw readArgs.ConnectByNameError;
      }
    }

    public async Task<int> ReadAsync(IList<ArraySegment<byte>> bufferList, CancellationToken token) {
      // BufferList lets one receive scatter into several segments; BytesTransferred is the total
      // across them, and 0 on a stream socket means the peer closed.
      this.readArgs.BufferList = bufferList;
      if (this.socket.ReceiveAsync(this.readArgs)) {
        // Cancelling the token ends only this wait, not the receive already queued on the socket.
        await this.readSemaphore.WaitAsync(token);
      }
      return this.readArgs.BytesTransferred;
    }

    public async Task<int> WriteAsync(IList<ArraySegment<byte>> bufferList, CancellationToken token) {
      this.writeArgs.BufferList = bufferList;
      if (this.socket.SendAsync(this.writeArgs)) {
        await this.writeSemaphore.WaitAsync(token);
      }
      return this.writeArgs.BytesTransferred;
    }

    public void Close() {
      if (this.socket != null) {
        try {
          // Shutdown is tried only on a connected socket, and any exception is swallowed so that
          // Dispose below still runs.
          if (this.socket.Connected) {
            this.socket.Shutdown(SocketShutdown.Both);
            this.socket.Close();
          }
        } catch (Exception) {
          // Eat all exceptions received here 
        }
      }

      this.Dispose();
    }

    #region IDisposable Support
    public void Dispose() {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Handlers are detached before the args are disposed, and each field is nulled so a second
    /// call finds nothing left to release.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      if (disposing) {
        this.socket?.Dispose();
        this.socket = null;
        if (this.writeArgs != null) {
          this.writeArgs.Completed -= this.SignalCompleted;
        }
        if (this.readArgs != null) {
          this.readArgs.Completed -= this.SignalCompleted;
        }
        this.writeArgs?.Dispose();
        this.writeArgs = null;
        this.readArgs?.Dispose();
        this.readArgs = null;
        this.writeSemaphore?.Dispose();
        this.writeSemaphore = null;
        this.readSemaphore?.Dispose();
        this.readSemaphore = null;
      }
    }
    #endregion
  }
}

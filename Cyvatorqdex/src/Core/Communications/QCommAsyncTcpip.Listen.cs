using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Cyvator.qdex.Core.Communications {
  public partial class QCommAsyncTcpip {
    /// <summary>
    /// Queue length of connection attempts not yet accepted.
    /// </summary>
    private const int LISTEN_BACKLOG = 10;

    /// <summary>
    /// Binds a listening socket to the host and port of the URI; a host that is not an address is
    /// looked up and its first IPv4 address is used.
    /// </summary>
    public void Listen(Uri uri) {
      IPAddress address;
      if (!IPAddress.TryParse(uri.Host, out address)) {
        address = Array.Find(Dns.GetHostAddresses(uri.Host), a => a.AddressFamily == AddressFamily.InterNetwork);
      }

      this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
      this.socket.Bind(new IPEndPoint(address, uri.Port));
      this.socket.Listen(LISTEN_BACKLOG);
    }

    /// <summary>
    /// Waits for the next connection on the listening socket and returns a driver that reads and
    /// writes on it.
    /// </summary>
    public async Task<IQAsyncStreamDriver> AcceptAsync() {
      using (var acceptSemaphore = new SemaphoreSlim(0))
      using (var acceptArgs = new SocketAsyncEventArgs()) {
        acceptArgs.UserToken = acceptSemaphore;
        acceptArgs.Completed += this.SignalCompleted;
        // As with connect, a false return means the accept finished synchronously.
        if (this.socket.AcceptAsync(acceptArgs)) {
          await acceptSemaphore.WaitAsync();
        }
        acceptArgs.Completed -= this.SignalCompleted;

        if (acceptArgs.SocketError != SocketError.Success) {
          throw new SocketException((int)acceptArgs.SocketError);
        }

        var driver = new QCommAsyncTcpip();
        driver.Attach(acceptArgs.AcceptSocket);
        return driver;
      }
    }

    /// <summary>
    /// Sets up the read and write args of this driver around an already connected socket.
    /// </summary>
    private void Attach(Socket connectedSocket) {
      this.readSemaphore = new SemaphoreSlim(0);
      this.writeSemaphore = new SemaphoreSlim(0);

      this.readArgs = new SocketAsyncEventArgs();
      this.readArgs.UserToken = this.readSemaphore;
      this.readArgs.Completed += this.SignalCompleted;

      this.writeArgs = new SocketAsyncEventArgs();
      this.writeArgs.UserToken = this.writeSemaphore;
      this.writeArgs.Completed += this.SignalCompleted;

      this.socket = connectedSocket;
    }
  }
}

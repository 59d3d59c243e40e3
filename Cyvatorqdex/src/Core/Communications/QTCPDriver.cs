/*
 * Blocking TCP driver that either connects out to a host or listens on the loopback address for
 * one incoming connection, then moves bytes over the resulting NetworkStream. Listen must come
 * before Accept, which takes the first client, keeps its stream and stops the listener. Connect
 * and BeginConnect reuse or create the TcpClient and replace it when the old one was disposed.
 * Send and Receive report failure with negative values instead of throwing, and Receive closes the
 * client once the peer has ended the stream. The finalizer releases whichever stream, client and
 * listener are still held.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;

using Cyvator.qdex.Core.Communications;

namespace Cyvator.qdex.Core.Communications {
  public class QTCPDriver : IQOldStreamDriver {
    #region Private Members
    private int bytesReceived = 0;
    private bool connected = false;
    #endregion

    #region Public Properties
    public Uri URI { get; protected set; }
    public TcpClient TCPClient { get; private set; }
    public TcpListener TCPListener { get; private set; }
    public NetworkStream Stream { get; protected set; }

    public bool Connected {
      get {
        try {
          // TcpClient.Connected reflects the state as of the last I/O on the socket, not a live
          // probe of the peer.
          this.connected = (TCPClient != null) ? TCPClient.Connected : false;
        } catch (NullReferenceException) {
          this.connected = false;
        }
        return this.connected;
      }
    }

    public int ReceiveBytesAvailable {
      get {
        if (!Connected) {
          // Returns -803 instead of a byte count when there is no connected client.
          return -803;
        }
        return TCPClient.Available;
      }
    }

    public bool PendingConnectionsAvailable {
      get {
        // Once connected the driver reports no pending connections; only a listening, unconnected
        // driver asks the listener.
        if (Connected || TCPListener == null) {
          return false;
        }
        return TCPListener.Pending();
      }
    }
    #endregion

    /// <summary>
    /// Carries the driver, both callbacks and the caller's context through BeginConnect's
    /// AsyncState to the static completion callback.
    /// </summary>
    private class ConnectState<T> {
      public QTCPDriver driver;
      public Action<T> callback;
      public T context;
      public Action<T, Exception> errorCallback;

      public ConnectState(QTCPDriver driver, Action<T> callback, T context, Action<T, Exception> errorCallback) {
        this.driver = driver;
        this.callback = callback;
        this.context = context;
        this.errorCallback = errorCallback;
      }
    }

    #region C-Tor
    public QTCPDriver() { }

    ~QTCPDriver() {
      if (Stream != null) {
        Stream.Dispose();
      }
      if (TCPClient != null) {
        TCPClient.Close();
      }
      if (TCPListener != null) {
        TCPListener.Stop();
      }
    }

    #region IQStreamDriver

    public void Accept() {
      if (TCPListener == null) {
        throw new QStreamException("Must call Listen(..) first!", new ArgumentNullException("TCPListener"));
      }
      try {
        // AcceptTcpClient blocks until a client arrives; stopping the listener afterwards means
        // each Listen serves a single connection.
        TCPClient = TCPListener.AcceptTcpClient();
        Stream = TCPClient.GetStream();
        TCPListener.Stop();
      } catch (InvalidOperationException e) {
        
        // A stopped listener throws InvalidOperationException; when a URI is known, listening
        // restarts on it and Accept is called again.
        if (URI == null) {
          throw new QStreamException("Must call Listen(..) before calling Accept(..)!", e);
        } else {
          QLog.Write(this, "Attempted to call the driver level with Accept(..) before calling Listen(..). Fixing this gracefully..", QLogLevel.Debug);
          Listen(URI);
          Accept();
        }
      } catch (SocketException e) {
        QLog.Write(this, "Error Code " + e.ErrorCode.ToString(), QLogLevel.Error);
        throw new QStreamException("The TCP driver was unable to accept a connection.", e);
      }
      
    }

    public void Listen(Uri URI) {
      this.URI = URI;
      IPAddress local;
      if (URI.Host == "127.0.0.1" || URI.Host.ToLower() == "localhost") {
        local = IPAddress.Parse("127.0.0.1");
      } else {
        throw new QStreamException("Cannot listen on a non-local IP address (must be localhost or 127.0.0.1).", new ArgumentException("URI.Host"));
      }
      var ipe = new IPEndPoint(local, URI.Port);

      try {
        TCPListener = new TcpListener(ipe);
        TCPListener.Start();
      } catch (SocketException e) {
        throw new QStreamException(string.Format("The TCP driver was unable to start listening on port {0}.", URI.Port), e);
      }
    }

    public void Connect(Uri URI) {
      this.URI = URI;
      try {
        if (this.TCPClient == null) {
          this.TCPClient = new TcpClient();
        }
        // Blocks until connected; a SocketException is wrapped with the URI and its message.
        TCPClient.Connect(URI.Host, URI.Port);
        Stream = TCPClient.GetStream();
      }
      catch (ObjectDisposedException) {
        // A closed TcpClient throws ObjectDisposedException, so a new client is created and the
        // connect is retried.
        TCPClient = new TcpClient();
        Connect(URI);
      } catch (SocketException e) {
        throw new QStreamException(string.Format("Failed to connect to TCP host: {0} ({1})", URI, e.Message), e);
      }
    }

    private static void ConnectRequestCallback<T>(IAsyncResult result) {
      var state   = (ConnectState<T>)result.AsyncState;
      
      try {
        // EndConnect rethrows any connect failure, and it goes to errorCallback, as does an
        // exception thrown by the success callback itself.
        state.driver.TCPClient.EndConnect(result);
        state.callback(state.context);
      } catch(Exception exception) {
        state.errorCallback(state.context, exception);
      }
    }

    public IAsyncResult BeginConnect<T>(Uri uri, Action<T> callback, Action<T, Exception> errorCallback, T context) {
      this.URI = uri;
      try {
        if (this.TCPClient == null) {
          this.TCPClient = new TcpClient();
        }

        return this.TCPClient.BeginConnect(uri.Host, uri.Port, QTCPDriver.ConnectRequestCallback<T>, new ConnectState<T>(this, callback, context, errorCallback));
      } catch (ObjectDisposedException) {
        this.TCPClient = new TcpClient();
        return BeginConnect(uri, callback, errorCallback, context);
      } catch (SocketException e) {
        // A SocketException raised while starting the connect goes to errorCallback, and the
        // method returns null instead of an IAsyncResult.
        errorCallback(context, e);
      }

      return null;
    }

    public void Close() {
      try {
        if (TCPClient != null) {
          // Nulling the client makes Connected false and lets the next Connect create a new one;
          // Stream and the listener are left as they are.
          TCPClient.Close();
          TCPClient = null;
        }
      } catch (SocketException e) {
        throw new QStreamException("Failed to disconnect from TCP host.", e);
      }
    }

    public int Send(byte[] Buffer, int Offset, int Size) {
      if (!Connected) {
        return -557;
      }
      try {
        // Write blocks until all Size bytes are written, so Size itself is the count returned.
        Stream.Write(Buffer, Offset, Size);
        // The return is Size, the number of bytes written starting at Offset.
        return Size;
      }
      catch (IOException) {
        return -557;
      }

    }

    public int Receive(ref byte[] Buffer) {
      if (!Connected) {
        return -557;
      }
      try {
        // Read returns once any data is available, up to Buffer.Length bytes; a result of 0 means
        // the remote side closed the stream.
        bytesReceived = Stream.Read(Buffer, 0, Buffer.Length);
        if (bytesReceived == 0) {
          this.Close();
          bytesReceived = -557;
        }

        return bytesReceived;
      } catch (ArgumentOutOfRangeException e) {
        throw new QStreamException(String.Format("The number of bytes received by the driver ({0} bytes) exceeds the allocated buffer size ({1} bytes). Try receiving data from the stream more frequently.", ReceiveBytesAvailable, Buffer.Length), e);
      } catch (IOException) {
        return -557;
      }
    }
    #endregion
    #endregion
  }
}

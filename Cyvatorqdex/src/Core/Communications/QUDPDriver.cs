/*
 * Connectionless UDP driver offering the same listen, accept, connect, send and receive calls as
 * the TCP driver. Connected is an explicit flag set by Accept or Connect and cleared by Close or
 * on errors, because UDP has no connection state of its own. Listen binds a UdpClient to the local
 * address in the URI and Accept only marks it ready, while Connect binds the client to one remote
 * host. Receive records the sender of each datagram in remoteEndPoint, which Send uses when the
 * client has no default remote.
 */
using System;
using System.Net;
using System.Net.Sockets;

using Cyvator.qdex.Core.Communications;

namespace Cyvator.qdex.Core.Communications {
  public class QUDPDriver : IQOldStreamDriver {
    #region Private Members
    private Int32 bytesSent;
    private Int32 bytesReceived;

    private IPEndPoint localEndPoint;
    private IPEndPoint remoteEndPoint;
    #endregion

    #region Public Properties
    public UdpClient UDPClient { get; private set; }
    public Boolean Connected { get; protected set; }
    public Uri URI { get; protected set; }
    public int ReceiveBytesAvailable {
      get {
        if (!Connected || UDPClient == null) {
          // Returns -803 when the driver is not marked connected or no client was ever created.
          return -803;
        }
        return UDPClient.Available;
      }
    }
    public bool PendingConnectionsAvailable {
      get {
        // Always true: there is no handshake to wait for, so Accept may follow Listen at any time.
        return true;
      }
    }
    #endregion

    #region C-Tor / D-Tor
    public QUDPDriver() {
      Connected = false;
    }

    ~QUDPDriver() {
      if (UDPClient != null) {
        UDPClient.Close();
      }
    }
    #endregion



    #region IQStreamDriver

    public void Accept() {
      if (UDPClient == null) {
        throw new QStreamException("Must call Listen(..) first!", new ArgumentNullException("UDPClient"));
      }
      Connected = true;
    }

    public void Listen(Uri URI) {
      this.URI = URI;
      try {
        // The host must be a literal IP address; IPAddress.Parse throws FormatException for a name
        // such as localhost.
        localEndPoint = new IPEndPoint(IPAddress.Parse(URI.Host), URI.Port);
        UDPClient = new UdpClient(localEndPoint);
      } catch (SocketException e) {
        throw e;
      }
    }

    public void Connect(Uri URI) {
      this.URI = URI;
      try {
        // This constructor resolves the host and connects the socket, so datagrams go only to that
        // peer and only its datagrams are received.
        UDPClient = new UdpClient(URI.Host, URI.Port);
        localEndPoint = (IPEndPoint)UDPClient.Client.LocalEndPoint;
        remoteEndPoint = (IPEndPoint)UDPClient.Client.RemoteEndPoint;
        Connected = true;

        QLog.Write(this, "UDP is a connectionless protocol and the true connection state is not determine until sending/receiving [WARNING]", QLogLevel.Debug);
      } catch (SocketException e) {
        Connected = false;
        throw new QStreamException(string.Format("Failed to connect to UDP host: {0} ({1})", URI, e.Message), e);
      }
    }

    public void Close() {
      // The flag is cleared first and set back only if closing throws.
      Connected = false;
      try {
        if (UDPClient != null) {
          UDPClient.Close();
        }
      } catch (SocketException e) {
        Connected = true;
        throw new QStreamException("Failed to disconnect from UDP host.", e);
      }
    }

    public int Send(byte[] Buffer, int Offset, int Size) {
      if (!Connected) {
        return -557;
      }
      // UdpClient.Send takes no offset, so the data must start at index 0; Size bytes are sent
      // from there.
      if (Offset != 0) {
        throw new QStreamException("QUDPDriver can only support 0 for the offset parameter.", new InvalidOperationException("Offset != 0"));
      }

      try {
        try {
          this.bytesSent = UDPClient.Send(Buffer, Size);
        }
        catch (InvalidOperationException) {
          // A listening client has no default remote, so Send throws InvalidOperationException and
          // the datagram goes to remoteEndPoint, the last sender seen by Receive.
          this.bytesSent = UDPClient.Send(Buffer, Size, remoteEndPoint);
        }
        return this.bytesSent;
      } catch(ObjectDisposedException) {
          Close();
          return -557;
      } 
      catch (SocketException) {
          Close();
          return -557;
      }
    }

    public int Receive(ref byte[] Buffer) {
      if (!Connected) {
        return -557;
      }
      try {
        // Blocks for one whole datagram and replaces the caller's array with a new one sized to
        // it, which is why Buffer is passed by ref.
        Buffer = UDPClient.Receive(ref remoteEndPoint);
        this.bytesReceived = Buffer.Length;
        // An empty datagram is treated as a disconnect.
        if (bytesReceived == 0) {
          this.Connected = false;
          return -557;
        }
        if (remoteEndPoint != null) {
          this.Connected = true;
        }

        return this.bytesReceived;
      } catch(ObjectDisposedException) {
        Close();
        return -557;

      } catch (SocketException) {
        return -557;
      }
    }
    #endregion
  }
}

/*
 * Maps a protocol name to a new driver for each of three driver interfaces: the older blocking
 * drivers, the async drivers and the client drivers. Matching is exact and case-sensitive. 'tcpip'
 * and 'udp' are known to all three methods, 'file' only to GetClientDriver, and any other name
 * throws QStreamException with the name formatted into a resource message.
 */
using Cyvator.qdex.Core.Communications;
namespace Cyvator.qdex.Core.Communications {
    public class QStreamDriverFactory : IQStreamDriverFactory {
    public QStreamDriverFactory() {}
    /// <summary>
    /// Get the corresponding driver for the specified protocol.
    /// </summary>
    /// <param name="protocol">QDEUI protocol address (i.e. 'tcpip', 'udp', 'serial', 'mock', etc..)</param>
    public IQOldStreamDriver GetDriver(string protocol) {
      // A null protocol matches no case, falls to default and throws as well.
      switch (protocol) {
        case "tcpip": {
            return new QTCPDriver();
          }
        case "udp": {
            return new QUDPDriver();
          }
        default: {
            throw new QStreamException(string.Format(CoreResources.UnrecognizedProtocolException, protocol));
          }
      }
    }

    /// <summary>
    /// Each call builds a fresh instance, so the caller owns it and is responsible for closing it.
    /// </summary>
    public IQAsyncStreamDriver GetAsyncDriver(string protocol) {
      switch (protocol) {
        case "tcpip": {
            return new QCommAsyncTcpip();
        }
        case "udp": {
            return new QCommAsyncUdp();
        }
        default: {
            throw new QStreamException(string.Format(CoreResources.UnrecognizedProtocolException, protocol));
        }
      }
    }

    public IQClientStreamDriver GetClientDriver(string protocol) {
      switch (protocol) {
        case "tcpip": {
            return new QCommClientTcpip();
        }
        case "udp": {
            return new QCommClientUdp();
        }
        // Accepted only here; GetDriver and GetAsyncDriver reject 'file'.
        case "file": {
            return new QCommFile();
        }
        default: {
            throw new QStreamException(string.Format(CoreResources.UnrecognizedProtocolException, protocol));
        }
      }
    }
  }
}

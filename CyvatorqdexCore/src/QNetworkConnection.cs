/*
 * Lists network connection kinds, with Unknown as the last value.
 */
namespace Cyvator.qdex.Core
{
    public enum QNetworkConnection
    {
        Wifi,
        Ethernet,
        Mobile,
        Unknown
    }
}

/*
 * Lists log levels in order from Off through Error, numbered 0 to 5.
 */
namespace Cyvator.qdex.Core
{
    public enum QLogLevel
    {
        Off,
        Debug,
        Information,
        Warning,
        Notification,
        Error
    }
}

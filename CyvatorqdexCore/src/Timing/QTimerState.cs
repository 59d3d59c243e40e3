/*
 * Byte-sized timer states; Stopped is zero, so a default value reads as stopped.
 */
namespace Cyvator.qdex.Core.Timing
{
    public enum QTimerState : byte
    {
        Stopped,
        Stopping,
        Running
    }
}

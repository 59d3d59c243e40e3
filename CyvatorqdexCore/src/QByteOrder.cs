/*
 * Lists byte orders stored as a byte, with LittleEndian as 0 and BigEndian as 1.
 */
namespace Cyvator.qdex.Core
{
    public enum QByteOrder : byte
    {
        LittleEndian,
        BigEndian
    }
}

/*
 * Vertical alignment choices, with Top as zero and so the default.
 */
namespace Cyvator.qdex.Core.Style
{
    public enum QVerticalAlignment
    {
        Top,
        Center,
        Bottom
    }
}

/*
 * Horizontal text alignment choices, with Left as zero and so the default.
 */
namespace Cyvator.qdex.Core.Style
{
    public enum QTextAlignment
    {
        Left,
        Center,
        Right,
        Justify
    }
}

/*
 * Visibility states for a view, with Visible as zero and the default.
 */
namespace Cyvator.qdex.Core.Style
{
    public enum QVisibility
    {
        Visible,
        Hidden,
        Collapsed
    }
}

/*
 * Lists how an axis range is chosen: none, most recent, or min and max.
 */
namespace Cyvator.qdex.Core
{
    public enum QAxisRangeMode
    {
        None,
        MostRecent,
        MinMax
    }
}

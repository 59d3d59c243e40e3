/*
 * Declares the name under which a view is reported to analytics.
 */
namespace Cyvator.qdex.Core
{
    public interface IQAnalyticsView
    {
        string ViewName { get; }
    }
}

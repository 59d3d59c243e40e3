/*
 * Declares the name under which an object is reported to analytics.
 */
using Cyvator.qdex.Core.Analytics;

namespace Cyvator.qdex.Core
{
    public interface IQAnalyticsEntity
    {
        string EntityName { get; }
    }
}

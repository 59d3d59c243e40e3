/*
 * Holds a single record count and carries no JSON attributes.
 */
namespace Cyvator.qdex.Core.Analytics
{
    public class QPostAnalyticsResponse
    {
        public int NumRecordsAffected { get; set; }
    }
}

/*
 * Carries optional filters for an analytics query: nullable ids, offsets and timestamp bounds stay
 * null when unused, and ShowRawData defaults to false.
 */
using System;

namespace Cyvator.qdex.Core.Analytics
{
    public class QAnalyticsRequest
    {
        public string StockQueryName { get; set; }
        public Guid? SessionId { get; set; }
        public Guid? ModuleId { get; set; }
        public string View { get; set; }
        public string Action { get; set; }
        public string Entity { get; set; }
        public string Value { get; set; }
        public int? TimeOffset { get; set; }
        public DateTime? MinTimestamp { get; set; }
        public DateTime? MaxTimestamp { get; set; }
        public bool ShowRawData { get; set; }
    }
}

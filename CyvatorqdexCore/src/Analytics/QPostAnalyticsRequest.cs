/*
 * Groups one QClientAnalyticsSource with its list of QClientAnalyticsEvent items under source and
 * events keys.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Analytics
{
    public class QPostAnalyticsRequest
    {
        [JsonProperty("source")] public QClientAnalyticsSource Source { get; set; }

        [JsonProperty("events")] public List<QClientAnalyticsEvent> Events { get; set; }
    }
}

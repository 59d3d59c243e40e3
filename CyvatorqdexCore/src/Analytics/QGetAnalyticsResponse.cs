/*
 * Holds a tabular result: ColumnNames and ColumnTypes describe columns, and each inner list of
 * Data is one row of values. The constructor starts all lists empty, so a field absent from the
 * JSON reads as empty rather than null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cyvator.qdex.Core.Analytics
{
    public class QGetAnalyticsResponse
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("column_names")]
        public List<string> ColumnNames { get; set; }

        [JsonProperty("column_types")]
        public List<string> ColumnTypes { get; set; }

        [JsonProperty("data")]
        public List<List<object>> Data { get; set; }

        public QGetAnalyticsResponse()
        {
            ColumnNames = new List<string>();
            ColumnTypes = new List<string>();
            Data = new List<List<object>>();
        }
    }
}

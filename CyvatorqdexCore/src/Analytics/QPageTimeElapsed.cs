/*
 * Pairs a page number with elapsed seconds. ToString returns the JSON form, e.g.
 * {"page":3,"seconds":1.5}.
 */
using Newtonsoft.Json;

namespace Cyvator.qdex.Core.Analytics
{
    public class QPageTimeElapsed
    {
        [JsonProperty("page")] public int PageNum { get; set; }
        [JsonProperty("seconds")] public double Seconds { get; set; }

        public QPageTimeElapsed(int pageNum, double seconds)
        {
            PageNum = pageNum;
            Seconds = seconds;
        }

        public override string ToString() => JsonConvert.SerializeObject(this);
    }
}

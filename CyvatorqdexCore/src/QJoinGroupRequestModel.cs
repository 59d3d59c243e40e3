/*
 * Request body holding the access code sent to join a group.
 */
using Newtonsoft.Json;

namespace Cyvator.qdex.Core
{
    public class QJoinGroupRequestModel
    {
        [JsonProperty("AccessCode")]
        public string AccessCode
        {
            get;
            set;
        }
    }
}

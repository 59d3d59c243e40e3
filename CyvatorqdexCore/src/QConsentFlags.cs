/*
 * Carries data and email consent flags, serialized by Json.NET under fixed names matching the
 * property names.
 */
using Newtonsoft.Json;

namespace Cyvator.qdex.Core
{
    public class QConsentFlags
    {
        // MEMBERS
        [JsonProperty("IsDataConsentGiven")]
        public bool IsDataConsentGiven { get; set; }

        [JsonProperty("IsEmailConsentGiven")]
        public bool IsEmailConsentGiven { get; set; }

        // ****

        public QConsentFlags() 
        {
        }
    }
}

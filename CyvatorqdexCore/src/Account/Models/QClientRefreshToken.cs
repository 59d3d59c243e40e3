/*
 * Holds a refresh token's identifier and its issue and expiry times, serialized by Newtonsoft.Json
 * under the same names as the C# properties.
 */
using Newtonsoft.Json;
using System;

namespace Cyvator.qdex.Core.Account.Models
{
    public class QClientRefreshToken
    {
        [JsonProperty("Id")]
        public Guid Id { get; set; }

        [JsonProperty("IssuedUtc")]
        public DateTime IssuedUtc { get; set; }

        [JsonProperty("ExpiresUtc")]
        public DateTime ExpiresUtc { get; set; }
    }
}

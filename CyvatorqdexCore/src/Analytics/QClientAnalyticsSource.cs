/*
 * Describes the device, operating system and client that produced analytics events. Every
 * JsonRequired member must be present and non-null when Newtonsoft deserializes, or it throws.
 * DeviceBrand and DeviceModel are the only optional fields.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cyvator.qdex.Core.Analytics
{
    public class QClientAnalyticsSource
    {
        [JsonRequired, JsonProperty("id")] public Guid Id { get; set; }

        [JsonRequired, JsonProperty("device_id")]
        public string DeviceId { get; set; }

        [JsonProperty("device_brand")] public string DeviceBrand { get; set; }

        [JsonProperty("device_model")] public string DeviceModel { get; set; }

        [JsonRequired, JsonProperty("os_name")]
        public string OsName { get; set; }

        [JsonRequired, JsonProperty("os_version")]
        public string OsVersion { get; set; }

        /// <summary>
        /// Holds every locale the OS reports, while PreferredLocale holds a single one. Both are
        /// required.
        /// </summary>
        [JsonRequired, JsonProperty("os_locales")]
        public IEnumerable<string> OsLocales { get; set; }
        [JsonRequired, JsonProperty("preferred_locale")]
        public string PreferredLocale { get; set; }
        [JsonRequired, JsonProperty("client_name")]
        public string ClientName { get; set; }
        [JsonRequired, JsonProperty("client_version")]
        public string ClientVersion { get; set; }
    }
}

/*
 * Holds one session's identity, description, time window and the group and module IDs it covers,
 * serialised to JSON under snake_case names. Each deprecated property reads and writes the same
 * backing value under the older PascalCase name. As a result, serialisation writes both names, and
 * either name fills the record when it is read. The ID collections are deduplicated on every set
 * and get. IsCurrent, IsPending and IsExpired compare the current UTC time with DateStart and
 * DateEnd and are not serialised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;

namespace Cyvator.qdex.Core.Library
{
    public class QSessionDetails
    {
        private ICollection<Guid> groupIds;
        private ICollection<Guid> moduleIds;

        [JsonProperty("id")]
        public Guid SessionId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("date_start")]
        public DateTime DateStart { get; set; }
        [JsonProperty("date_end")]
        public DateTime DateEnd { get; set; }
        [JsonProperty("group_ids")]
        public ICollection<Guid> GroupIds
        {
            // Each read returns a new deduplicated list, so changing that list does not change the
            // record; a null field stays null.
            get { return this.groupIds?.Distinct().ToList(); }
            set
            {
                // Duplicates are removed when the value is stored, and a null value throws
                // ArgumentNullException from Distinct.
                this.groupIds = value
                                    .Distinct()
                                    .ToList();
            }
        }
        [JsonProperty("module_ids")]
        public ICollection<Guid> ModuleIds
        {
            get { return this.moduleIds?.Distinct().ToList(); }
            set
            {
                this.moduleIds = value
                                     .Distinct()
                                     .ToList();
            }
        }

        // Deprecated properties required to support client backwards compatibility
        [JsonProperty("SessionId"), Obsolete("Required for client backwards compatibility and will be removed in a future release. Use SessionId instead.")]
        public Guid SessionIdDeprecated
        {
            get { return this.SessionId; }
            set { this.SessionId = value; }
        }

        [JsonProperty("Name"), Obsolete("Required for client backwards compatibility and will be removed in a future release. Use Name instead.")]
        public string NameDeprecated
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        [JsonProperty("Description"), Obsolete("Required for client backwards compatibility and will be removed in a future release. Use Description instead.")]
        public string DescriptionDeprecated
        {
            get { return this.Description; }
            set { this.Description = value; }
        }

        [JsonProperty("DateStart"), Obsolete("Required for client backwards compatibility and will be removed in a future release.  Use DateStarted instead.")]
        public DateTime DateStartDeprecated
        {
            get { return this.DateStart; }
            set { this.DateStart = value; }
        }

        [JsonProperty("DateEnd"), Obsolete("Required for client backwards compatibility and will be removed in a future release. Use DateEnd instead.")]
        public DateTime DateEndDeprecated
        {
            get { return this.DateEnd; }
            set { this.DateEnd = value; }
        }

        [JsonProperty("GroupIds"), Obsolete("Required for client backwards compatibility and will be removed in a future release. Use GroupIds instead.")]
        public ICollection<Guid> GroupIdsDeprecated
        {
            // This shares the groupIds field with GroupIds, so whichever JSON name is read last
            // sets the value.
            get { return this.groupIds?.Distinct().ToList(); }
            set { this.groupIds = value.Distinct().ToList(); }
        }

        [JsonProperty("ModuleIds"), Obsolete("Required for client backwards compatibility and will be removed in a future release. Use ModuleIds instead.")]
        public ICollection<Guid> ModuleIdsDeprecated
        {
            get { return this.moduleIds?.Distinct().ToList(); }
            set { this.moduleIds = value.Distinct().ToList(); }
        }

        [JsonIgnore]
        public bool IsCurrent
        {
            get
            {
                // DateTime comparison uses ticks and ignores Kind, so DateStart and DateEnd are
                // treated as UTC. The window is half-open: the session is current from DateStart
                // up to, but not including, DateEnd.
                var now = DateTime.UtcNow;
                return now >= this.DateStart && now < this.DateEnd;
            }
        }

        [JsonIgnore]
        public bool IsPending
        {
            get { return DateTime.UtcNow < this.DateStart; }
        }

        [JsonIgnore]
        public bool IsExpired
        {
            get { return DateTime.UtcNow > this.DateEnd; }
        }
    }
}

/*
 * Describes a group of learning modules as it appears in JSON: identity, name and description,
 * creator and dates, an access code, its type, a demo flag and the ids of its modules. The
 * constants give fixed ids for the built-in groups, among them a feedback group, and display names
 * for the public and personal groups.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Cyvator.qdex.Core.Library
{
    // Encapsulates an item of data.
    public class QLearningModuleGroup
    {
        public const string FeaturedGroupId = "2ad99017-c0b5-4fb8-b448-531d5ff80aa8";
        public const string RecentGroupId = "e0c0b52d-4335-4a1b-ba30-3d6aab2cf58a";
        public const string MyGroupId = "0df813bc-5e62-468a-8891-6bfe0701f0eb";
        public const string PublicGroupId = "5459683b-f7c7-45f5-b01a-c9fdd1175a3c";
        public const string FeedbackGroupId = "f9b32459-925a-410e-a16e-b7b0c6a5da7e";
        public const string EmptyLibraryGroupId = "119384f3-c484-4c9a-8222-b02c4f477c34";
        public const string PublicGroupName = "Public Learning Modules";
        public const string MyGroupName = "My Learning Modules";

        /// <summary>
        /// Defaults to General with an empty id collection, so a group built in code has a usable
        /// list before any ids are added.
        /// </summary>
        public QLearningModuleGroup()
        {
            GroupType = QLearningModuleGroupType.General;
            ModuleIds = new List<Guid>();
        }


        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("created_by_id")]
        public string CreatedById { get; set; }

        [JsonProperty("created_on")]
        public DateTime? CreatedOn { get; set; }

        [JsonProperty("modified_on")]
        public DateTime? ModifiedOn { get; set; }

        [JsonProperty("access_code")]
        public string AccessCode { get; set; }

        /// <summary>
        /// Serialized as the enum member name rather than its number.
        /// </summary>
        [JsonProperty("group_type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public QLearningModuleGroupType GroupType { get; set; }

        [JsonProperty("is_demo_group")]
        public bool IsDemoGroup { get; set; }

        [JsonProperty("module_ids")]
        public virtual ICollection<Guid> ModuleIds { get; set; }
    }
}

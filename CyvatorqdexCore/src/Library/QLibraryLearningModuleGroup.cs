using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Cyvator.qdex.Core.Library
{
    /// <summary>
    /// Local copy of a group that also keeps module order and the scroll offset, which is not
    /// serialized.
    /// </summary>
    public class QLibraryLearningModuleGroup : QLearningModuleGroup
    {
        public QLibraryLearningModuleGroup() : base()
        {
            ModuleIds = new List<Guid>();
            DefaultModuleOrder = new List<Guid>();
        }

        [JsonProperty("default_module_order")]
        public IList<Guid> DefaultModuleOrder { get; set; }

        [JsonIgnore]
        public float? ContentOffset { get; set; }


        /// <summary>
        /// Shallow copy: ModuleIds and DefaultModuleOrder remain shared with the original.
        /// </summary>
        public QLibraryLearningModuleGroup Copy()
        {
            return this.MemberwiseClone() as QLibraryLearningModuleGroup;
        }

        /// <summary>
        /// Updates the current instance with the given group data. This method is safe to invoke on the UI thread.
        ///
        /// Additionally, it adds any missing downloaded learning modules, re-orders
        /// module ids, and ensures only valid modules are within this container.
        /// </summary>
        /// <param name="group">Group.</param>
        /// <param name="moduleMap">A list of valid modules</param>
        public QLibraryLearningModuleGroup Synchronize
            (QLearningModuleGroup group,
                IReadOnlyDictionary<Guid, QLearningModule> moduleMap)
        {
            AccessCode = group.AccessCode;
            CreatedById = group.CreatedById;
            CreatedOn = group.CreatedOn;
            Description = group.Description;
            Id = group.Id;
            IsDemoGroup = group.IsDemoGroup;
            GroupType = group.GroupType;
            ModifiedOn = group.ModifiedOn;
            Name = group.Name;

            // locally downloaded modules need to be added
            var locallyDownloadedModuleIds = moduleMap
                .Where(entry => ModuleIds.Contains(entry.Key) && entry.Value.IsDownloaded)
                .Select(entry => entry.Key);

            var newModuleIds = new List<Guid>();
            foreach (var id in group.ModuleIds.Union(locallyDownloadedModuleIds))
            {
                // IDs missing from moduleMap are discarded, so the group never refers to unknown
                // modules.
                if (moduleMap.ContainsKey(id))
                {
                    newModuleIds.Add(id);
                }
            }
            ModuleIds = newModuleIds;

            // Previously known IDs that the server no longer lists come first, followed by the
            // server's list in its own order. For example, old [A,B,C] and server [C,D] give
            // [A,B,C,D].
            var activeModuleIds = group.ModuleIds;
			var newTrailingModuleIds = DefaultModuleOrder
				.Except(activeModuleIds);
			DefaultModuleOrder = newTrailingModuleIds
                .Concat(activeModuleIds)
                .ToList();

            return this;
        }
    }
}

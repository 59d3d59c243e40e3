/*
 * Local library snapshot: modules keyed by id, plus lists of groups and sessions; the constructor
 * starts each collection empty, so a new snapshot can be filled directly.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cyvator.qdex.Core.Library
{
    public class QLibraryData
    {
        public QLibraryData()
        {
            ModuleMap = new Dictionary<Guid, QLearningModule>();
            Groups = new List<QLibraryLearningModuleGroup>();
            Sessions = new List<QSessionDetails>();
        }

        [JsonProperty("module_map")]
        public IDictionary<Guid, QLearningModule> ModuleMap { get; set; }

        [JsonProperty("groups")]
        public IList<QLibraryLearningModuleGroup> Groups { get; set; }

        [JsonProperty("sessions")]
        public IList<QSessionDetails> Sessions { get; set; }
    }
}

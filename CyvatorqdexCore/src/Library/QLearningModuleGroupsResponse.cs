/*
 * Holds one server reply listing modules, groups and sessions; the constructor starts each as an
 * empty array, so a reply lacking a key leaves an empty sequence instead of null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cyvator.qdex.Core.Library
{
    public class QLearningModuleGroupsResponse
    {
        public QLearningModuleGroupsResponse()
        {
            Modules = new QLearningModule[0];
            Groups = new QLearningModuleGroup[0];
            Sessions = new QSessionDetails[0];
        }

        [JsonProperty("modules")]
        public IEnumerable<QDocumentRecord> Modules { get; set; }

        [JsonProperty("groups")]
        public IEnumerable<QLearningModuleGroup> Groups { get; set; }

        [JsonProperty("sessions")]
        public IEnumerable<QSessionDetails> Sessions { get; set; }
    }
}

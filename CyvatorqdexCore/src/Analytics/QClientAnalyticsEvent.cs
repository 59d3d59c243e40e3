/*
 * Models one client analytics event for Newtonsoft JSON under snake_case keys, with Id kept out of
 * the JSON. Both constructors stamp the current UTC time. Assigning ModuleId also resolves the
 * library manager from QContext.Container and fills SessionIds with every session whose ModuleIds
 * include that module.
 */
using Newtonsoft.Json;
using Cyvator.qdex.Core.Library;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;

namespace Cyvator.qdex.Core.Analytics
{
    public class QClientAnalyticsEvent
    {
        [JsonIgnore] public Guid Id { get; set; }

        /// <summary>
        /// JsonRequired makes deserialization throw when timestamp is missing or null, though both
        /// constructors already set it.
        /// </summary>
        [JsonRequired, JsonProperty("timestamp")] public DateTime Timestamp { get; set; }

        Guid? moduleId;
        [JsonProperty("module_id")]
        public Guid? ModuleId
        {
            get => moduleId;
            set
            {
                moduleId = value;
                // Setting null clears the module but leaves any earlier SessionIds in place.
                if (value == null) 
                    return;

                // With no container, sessions is null and SessionIds is left untouched.
                IReadOnlyList<QSessionDetails> sessions = QContext.Container?.Resolve<IQLibraryManager>().Sessions;
                List<Guid> sessionIds = sessions?.Where(x => x.ModuleIds.Contains(value.Value)).Select(x => x.SessionId).ToList();
                // Only a non-empty match overwrites SessionIds. A module found in no session keeps
                // the previous value, which is null for a new event.
                if (sessionIds != null && sessionIds.Any()) SessionIds = sessionIds;
            }
        }

        [JsonProperty("session_ids")] public IEnumerable<Guid> SessionIds { get; set; }

        [JsonProperty("view")] public string ViewName { get; set; }

        [JsonRequired, JsonProperty("action")] public string Action { get; set; }

        [JsonProperty("entity")] public string Entity { get; set; }

        [JsonProperty("value")] public string Value { get; set; }

        public QClientAnalyticsEvent(
            string viewName,
            string action,
            Guid? moduleId = null,
            string entity = null,
            string value = null)
        {
            Timestamp = DateTime.UtcNow;
            // Goes through the property setter, so building an event with a module id triggers the
            // session lookup.
            ModuleId = moduleId;
            ViewName = viewName;
            Action = action;
            Entity = entity;
            Value = value;
            Id = default(Guid);
        }

        public QClientAnalyticsEvent()
        {
            Timestamp = DateTime.UtcNow;
            Id = default(Guid);
        }

        public override string ToString()
        {
            return $"\n***Analytics Event***\n" +
                   $"ModuleId: {ModuleId}\n" +
                   $"View Name: {ViewName}\n" +
                   $"Action: {Action}\n" +
                   $"Entity: {Entity}\n" +
                   $"Value: {Value}\n";
        }
    }
}

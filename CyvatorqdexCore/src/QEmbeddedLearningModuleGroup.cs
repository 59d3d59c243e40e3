/*
 * Builds a fixed list holding one built-in general group and exposes it read-only. The group's
 * only member ID comes from the first entry of QEmbeddedDocuments, which links the built-in group
 * to the built-in module.
 */
using System;
using System.Collections.Generic;
using Cyvator.qdex.Core.Library;

namespace Cyvator.qdex.Core
{
    public static class QEmbeddedLearningModuleGroup
    {
        static List<QLearningModuleGroup> embeddedLearningModuleGroup;
        public static IReadOnlyList<QLearningModuleGroup> EmbeddedLearningModuleGroup => embeddedLearningModuleGroup;

        static QEmbeddedLearningModuleGroup()
        {
            embeddedLearningModuleGroup = new List<QLearningModuleGroup>();
            // Reading QEmbeddedDocuments.EmbeddedDocuments[0] runs that class's static constructor
            // first, so the module exists by then; an empty module list would make this index
            // throw.
            embeddedLearningModuleGroup.Add(new QLearningModuleGroup()
            {
                AccessCode = "G0QDEX",
                Description = "built in group",
                Id = Guid.Parse("888b73d0-8578-42f3-99b0-0da312a3372b"),
                GroupType = QLearningModuleGroupType.General,
                Name = "Welcome to qdex",
                CreatedOn = DateTime.MinValue,
                ModuleIds = new List<Guid>() { QEmbeddedDocuments.EmbeddedDocuments[0].ID }
            });
        }
    }
}

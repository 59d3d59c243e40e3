/*
 * Learning module state carrying only a settable Guid identifier.
 */
using System;

namespace Cyvator.qdex.Core.State
{
    public class QLearningModuleState : IQLearningModuleState
    {
        public Guid Id { get; set; }

        public QLearningModuleState()
        {
        }
    }
}

/*
 * Per-module saved state keyed by the module's Guid.
 */
using System;

namespace Cyvator.qdex.Core.State {
  public interface IQLearningModuleState {

    Guid Id { get; set; }

  }
}

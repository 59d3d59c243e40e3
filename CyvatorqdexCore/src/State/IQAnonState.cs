/*
 * Saved anonymous state exposing a single anonymous Guid.
 */
using System;

namespace Cyvator.qdex.Core.State {
  public interface IQAnonState {

    Guid AnonymousId { get; }

  }
}

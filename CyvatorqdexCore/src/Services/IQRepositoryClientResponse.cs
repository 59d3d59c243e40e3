/*
 * Generic repository result pairing a value with an error.
 */
using System;

namespace Cyvator.qdex.Core.Services {

  public interface IQRepositoryClientResponse<T> {

    T         Value { get; }
    Exception Error { get; }

  }

}

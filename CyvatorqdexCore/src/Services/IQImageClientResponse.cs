/*
 * Generic image lookup result holding a value and an error.
 */
using System;

namespace Cyvator.qdex.Core.Services {

  public interface IQImageClientResponse<T> {

    T         Value { get; }
    Exception Error { get; }

  }

}

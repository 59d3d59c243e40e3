/*
 * Upload result: a success flag and any error encountered.
 */
using System;

namespace Cyvator.qdex.Core.Services {

  public interface IQFileUploadClientResponse {
    bool      Success         { get; }
    Exception Error           { get; }

  }

}

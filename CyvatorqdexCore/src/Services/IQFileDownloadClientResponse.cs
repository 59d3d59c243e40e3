/*
 * Download result: a success flag, the saved file path, and any error.
 */
using System;

namespace Cyvator.qdex.Core.Services {

  public interface IQFileDownloadClientResponse {

    bool    Success         { get; }
    string  DownloadPath    { get; }
    Exception Error           { get; }
  }

}

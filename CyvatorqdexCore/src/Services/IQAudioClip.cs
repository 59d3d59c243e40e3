/*
 * Disposable audio clip with a sound id, a URI and explicit load and unload.
 */
using System;

namespace Cyvator.qdex.Core.Services {

  public interface IQAudioClip : IQAudioClipId, IDisposable {
    string Uri     { get; }
    bool   IsLoaded { get; }

    void Load();
    void Unload();
  }

}

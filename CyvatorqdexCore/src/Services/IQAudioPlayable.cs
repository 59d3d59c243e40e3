/*
 * Disposable playback control: play, pause, resume and stop.
 */
using System;

namespace Cyvator.qdex.Core.Services {

  public interface IQAudioPlayable : IDisposable {

    void Play();
    void Pause();
    void Resume();
    void Stop();

  }

}

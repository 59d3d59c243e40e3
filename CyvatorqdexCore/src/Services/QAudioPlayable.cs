/*
 * Abstract base for playable audio: it declares the Play, Pause, Resume and Stop transport calls
 * and the standard Dispose pattern, and leaves the volume and pan fields for derived classes to
 * use.
 */
using System;

namespace Cyvator.qdex.Core.Services
{
    public abstract class QAudioPlayable : IQAudioPlayable
    {
        #region Private Members
        protected float volume;
        protected float pan;
        #endregion Private Members

        #region Public Interface
        public QAudioPlayable()
        {
        }

        public abstract void Play();

        public abstract void Pause();

        public abstract void Resume();

        public abstract void Stop();

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion Public Interface
    }
}

/*
 * Abstract base for audio clips: each instance keeps its source Uri and gets a SoundId from a
 * static counter shared by all subclasses, while derived classes supply Load and Unload and set
 * IsLoaded.
 */
using System;

namespace Cyvator.qdex.Core.Services
{
    public abstract class QAudioClipBase : IQAudioClip
    {
        #region Private Members
        private static int soundIdCounter;
        #endregion Private Members

        #region Public Interface  
        public int SoundId { get; protected set; }

        public string Uri { get; private set; }

        public bool IsLoaded { get; protected set; }

        public QAudioClipBase(string uri)
        {
            Uri = uri;
            // Pre-increment, so the first clip built gets 1 and the next gets 2, whatever subclass
            // each belongs to.
            SoundId = ++soundIdCounter;
        }

        public abstract void Load();

        public abstract void Unload();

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

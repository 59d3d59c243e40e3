using System;
using Android.Media;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Services;
using Cyvator.qdex.Core.Utilities;
using Unity;

namespace Cyvator.qdex.Play.Droid.Services
{
    /// <summary>
    /// Android Audio Clip - loads to a SoundPool.
    /// </summary>
    public class QAudioClip : QAudioClipBase
    {
        /// <summary>
        /// Load priority passed to SoundPool.LoadAsync.
        /// </summary>
        public const int ClipPriority = 1;

        /// <summary>
        /// The native sound ID.
        /// </summary>
        public int NativeSoundId { get; private set; }

        private QAudioService audioService;
        private SoundPool soundPool;
        private System.Threading.Tasks.Task<int> loadTask;
        
        /// <summary>
        /// Initialises a new instance of the QAudioClip class.
        /// </summary>
        /// <param name="uri">The URI.</param>
        public QAudioClip(string uri) : base(uri)
        {
            // The clip depends on the audio service registered in the container being this Android
            // QAudioService; otherwise the cast yields null.
            audioService = Cyvator.qdex.Core.QContext.Container.Resolve<IQAudioService>() as QAudioService;
            soundPool = audioService.SoundPool;
        }

        /// <summary>
        /// Finalises an instance of the QAudioClip class.
        /// </summary>
        ~QAudioClip()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the QAudioClip and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            Unload();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Loads the clip.
        /// </summary>
        public override void Load()
        {
            // The handler is shared pool-wide, so every clip sees every completion and filters by
            // sample ID.
            soundPool.LoadComplete += SoundPool_LoadComplete;
            loadTask = soundPool.LoadAsync(QUriUtilities.GetAbsoluteUri(Uri), priority: ClipPriority);
        }

        /// <summary>
        /// Unloads the clip.
        /// </summary>
        public override void Unload()
        {
            if (soundPool != null)
            {
                soundPool.LoadComplete -= SoundPool_LoadComplete;
                // NativeSoundId is 0 if loading never completed.
                soundPool.Unload(NativeSoundId);
                // Clearing the pool makes a second Unload, such as from the finalizer after
                // Dispose, do nothing.
                soundPool = null;
            }

            audioService = null;
        }

        private void SoundPool_LoadComplete(object sender, SoundPool.LoadCompleteEventArgs e)
        {
            // Fires for any sample in the pool; only the completion whose ID matches this clip's
            // finished load task is accepted.
            if (loadTask.IsCompleted && loadTask.Result == e.SampleId)
            {
                NativeSoundId = loadTask.Result;
                IsLoaded = true;
                // Marks the clip loaded before waking waiting streams, so their Play calls go
                // straight to the pool.
                audioService.PlayAwaitingStreams(this);
            }
        }
    }
}

/*
 * Abstract stream over a clip: each instance holds the clip it was built from and gets a StreamId
 * from a static counter shared by all subclasses, while volume, pan, rate, looping and playing
 * state are left to derived classes.
 */
namespace Cyvator.qdex.Core.Services
{
    public abstract class QAudioStreamBase : QAudioPlayable, IQAudioStream
    {
        #region Private Members
        protected float playbackRate;
        protected int numLoops;
        #endregion Private Members

        #region Constants
        /// <summary>
        /// Bounds for pan and playback rate, available to derived classes; the abstract properties
        /// here do no clamping.
        /// </summary>
        protected const float MinPan = -100;
        protected const float MaxPan = 100;
        protected const float MinPlaybackRate = 50;
        protected const float MaxPlaybackRate = 200;
        #endregion Constants

        #region Public Interface
        private static int streamIdCounter;

        public int StreamId { get; private set; }

        public IQAudioClip Clip { get; private set; }

        public bool PlayOnLoad { get; protected set; }

        public QAudioStreamBase(IQAudioClip audioClip)
        {
            Clip = audioClip;
            // Pre-increment, so the first stream built gets 1, whatever its subclass.
            StreamId = ++streamIdCounter;
        }

        public abstract float Volume { get; set; }

        public abstract float Pan { get; set; }

        public abstract float PlaybackRate { get; set; }

        public abstract int NumLoops { get; set; }

        public abstract bool IsPlaying { get; }

        protected override void Dispose(bool disposing)
        {
            // Drops only this stream's reference to the clip; the clip itself is not disposed
            // here.
            Clip = null;
            base.Dispose(disposing);
        }
        #endregion Public Interface
    }
}

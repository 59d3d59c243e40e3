using System.Collections.Generic;

namespace Cyvator.qdex.Core.Services
{
    /// <summary>
    /// Class defining the base implementation of an <see cref="IQAudioTrack"/> and is <see cref="IQAudioPlayable"/>.
    /// </summary>
    public abstract class QAudioTrackBase : QAudioPlayable, IQAudioTrack
    {
        /// <summary>
        /// Constant storing the assumed minimum audio pan value.
        /// </summary>
        protected const float MinPan = -100.0f;

        /// <summary>
        /// Constant storing the assumed maximum audio pan value.
        /// </summary>
        protected const float MaxPan = 100.0f;

        /// <summary>
        /// Constant storing the assumed minimum audio play back rate value.
        /// </summary>
        protected const float MinPlaybackRate = 50.0f;

        /// <summary>
        /// Constant storing the assumed maximum audio play back rate value.
        /// </summary>
        protected const float MaxPlaybackRate = 200.0f;

        /// <summary>
        /// The total number of audio tracks.
        /// </summary>
        private static int trackIdCounter;

        /// <summary>
        /// Backing field for the <see cref="Uri"/> property.
        /// </summary>
        protected List<string> uris;

        /// <summary>
        /// The index into the audio uris list.
        /// </summary>
        protected int currentUriIndex;

        /// <summary>
        /// True if the audio track is to play the list of uris.
        /// </summary>
        protected bool isPlayingSequence;

        /// <summary>
        /// Backing field for the <see cref="Duration"/> property.
        /// </summary>
        protected float duration;

        /// <summary>
        /// Backing field for the <see cref="Position"/> property.
        /// </summary>
        protected float startPosition;

        /// <summary>
        /// Backing field for the <see cref="PlaybackRate"/> property.
        /// </summary>
        protected float playbackRate;

        #region IQMediaPlayable Implementation

        /// <summary>
        /// Gets or sets the value indicating if the audio track should be looping playback.
        /// </summary>
        public abstract bool Looping { get; set; }

        /// <summary>
        /// Backing field for the <see cref="Looping"/> property.
        /// </summary>
        protected bool looping;

        #endregion

        #region IQAudioTrack Implementation

        /// <summary>
        /// Gets or sets the audio track volume.
        /// </summary>
        public abstract float Volume { get; set; }

        /// <summary>
        /// Gets or sets the audio track pan.
        /// </summary>
        public abstract float Pan { get; set; }

        /// <summary>
        /// Gets or sets the audio track play back rate.
        /// </summary>
        public abstract float PlaybackRate { get; set; }

        /// <summary>
        /// Gets the value indicating whether the audio track is playing.
        /// </summary>
        public abstract bool IsPlaying { get; }

        /// <summary>
        /// Gets the audio track duration in seconds.
        /// </summary>
        public abstract float Duration { get; }

        /// <summary>
        /// Gets the current position in seconds of the track source when the track is playing.
        /// </summary>
        public abstract float Position { get; }

        /// <summary>
        /// Seeks to a specific position in the track source.
        /// </summary>
        public abstract void SeekTo(float time);
        #endregion

        #region IQAudioTrackId Implementation

        /// <summary>
        /// Gets the audio track ID.
        /// </summary>
        public int TrackId { get; private set;  }
        
        #endregion
        
        /// <summary>
        /// Gets the audio track source URI.
        /// </summary>
        public string Uri
        {
            // Returns null rather than throwing when the index is outside the list, which covers
            // an empty list and any negative index a subclass may set.
            get
            {
                if (currentUriIndex < 0 || currentUriIndex >= uris.Count)
                {
                    return null;
                }

                return uris[currentUriIndex];
            }
        }

        /// <summary>
        /// A constructor for the audio track base. 
        /// </summary>
        /// <param name="uri">The uri to the audio.</param>
        /// <param name="settings">The track settings.</param>
        public QAudioTrackBase(string uri, QAudioTrackSettings settings = null)
        {
            // The counter is static and shared by every track, so ids start at 1 and grow by one
            // per construction. The pre-increment is not atomic, so tracks built on two threads at
            // once can get the same id.
            TrackId = ++trackIdCounter;
            // A single-uri track is stored as a one-element list, so Uri and sequence playback
            // treat both constructors the same way.
            uris = new List<string>()
            {
                uri
            };

            SetValues(settings);
        }

        /// <summary>
        /// A constructor for the audio track base. 
        /// </summary>
        /// <param name="uris">An ordered list of uris to the audio.</param>
        /// <param name="settings">The track settings.</param>
        public QAudioTrackBase(IEnumerable<string> uris, QAudioTrackSettings settings = null)
        {
            TrackId = ++trackIdCounter;
            // The list is copied, so later changes to the caller's sequence do not reach the
            // track. A null argument makes the List constructor throw ArgumentNullException.
            this.uris = new List<string>(uris);

            SetValues(settings);
        }

        private void SetValues(QAudioTrackSettings settings)
        {            
            // A duration of -1 marks the duration as not yet known. It is set before the settings
            // branch, so it holds whether or not settings were given.
            duration = -1.0f;
            if (settings != null)
            {
                volume = settings.Volume;
                pan = settings.Pan;
                playbackRate = settings.PlaybackRate;
                startPosition = settings.Position;
                looping = settings.Looping;
            }
            else
            {
                // With no settings, volume and playback rate take the value of MaxPan, which is
                // 100, and pan is centred at 0. A playback rate of 100 falls inside the
                // MinPlaybackRate to MaxPlaybackRate range of 50 to 200.
                volume = MaxPan;
                pan = 0.0f;
                playbackRate = MaxPan;
                startPosition = 0.0f;
                looping = false;
            }
        }

        /// <summary>
        /// Plays the list of uris in sequence.
        /// </summary>
        public virtual void PlayInSequence()
        {
            // This only sets the flag. Starting playback and moving currentUriIndex through the
            // list are left to derived classes that override this method.
            isPlayingSequence = true;
        }
    }
}

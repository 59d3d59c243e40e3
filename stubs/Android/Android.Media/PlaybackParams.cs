// Stands in for Android.Media.PlaybackParams of Xamarin's Mono.Android (android.media.PlaybackParams): the
// speed and pitch a media player plays at.
using System;
using Android.Runtime;

namespace Android.Media
{
    [Register("android/media/PlaybackParams", DoNotGenerateAcw = true)]
    public sealed class PlaybackParams : Java.Lang.Object
    {
        public const int AudioFallbackModeDefault = 0;

        int audioFallbackMode;
        float pitch = 1f;

        public PlaybackParams()
        {
            Speed = 1f;
        }

        /// <summary>
        /// The factor of normal speed.
        /// </summary>
        internal float Speed { get; private set; }

        public PlaybackParams SetAudioFallbackMode(int audioFallbackMode)
        {
            this.audioFallbackMode = audioFallbackMode;
            return this;
        }

        public PlaybackParams SetPitch(float pitch)
        {
            if (pitch < 0f)
            {
                throw new ArgumentException("pitch must not be negative");
            }
            this.pitch = pitch;
            return this;
        }

        public PlaybackParams SetSpeed(float speed)
        {
            Speed = speed;
            return this;
        }
    }
}

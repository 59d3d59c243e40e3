// Stands in for Android.Media.ToneGenerator of Xamarin's Mono.Android (android.media.ToneGenerator): plays
// the phone's standard tones on an audio stream. It keeps which tone is on; nothing is heard.
using System;
using Android.Runtime;

namespace Android.Media
{
    [Register("android/media/ToneGenerator", DoNotGenerateAcw = true)]
    public class ToneGenerator : Java.Lang.Object
    {
        Tone? playing;
        bool released;

        /// <summary>
        /// A generator on a stream, at a volume from 0 to 100.
        /// </summary>
        public ToneGenerator(Stream streamType, int volume)
        {
            if (volume < 0 || volume > 100)
            {
                throw new ArgumentOutOfRangeException(nameof(volume));
            }
        }

        /// <summary>
        /// Starts a tone (stopping the one on); false once released.
        /// </summary>
        public bool StartTone(Tone toneType)
        {
            if (released)
            {
                return false;
            }
            playing = toneType;
            return true;
        }

        public void StopTone()
        {
            playing = null;
        }

        public void Release()
        {
            playing = null;
            released = true;
        }
    }
}

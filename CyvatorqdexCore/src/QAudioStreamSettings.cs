/*
 * Holds playback settings for an audio stream; the constructor gives no loops, pan 0, and playback
 * rate and volume of 100.
 */
namespace Cyvator.qdex.Core
{
    public class QAudioStreamSettings
    {
        // MEMBERS
        public int NumLoops { get; set; }
        public float Pan { get; set; }
        public float PlaybackRate { get; set; }
        public float Volume { get; set; }

        // ****

        public QAudioStreamSettings()
        {
            NumLoops = 0;
            Pan = 0;
            PlaybackRate = 100;
            Volume = 100;
        }
    }
}

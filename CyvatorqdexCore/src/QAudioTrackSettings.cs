/*
 * Holds playback settings for an audio track; the constructor starts with looping off, pan and
 * position at 0, and volume at 100.
 */
namespace Cyvator.qdex.Core
{
    public class QAudioTrackSettings
    {
        // MEMBERS
        public bool Looping { get; set; }
        public float Pan { get; set; }
        public float PlaybackRate { get; set; }
        public float Position { get; set; }
        public float Volume { get; set; }

        // ****

        public QAudioTrackSettings()
        {
            Looping = false;
            Pan = 0;
            Position = 0;
            Volume = 100;
        }
    }
}

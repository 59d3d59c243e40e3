// Stands in for Android.Media.AudioTrack of Xamarin's Mono.Android (android.media.AudioTrack): a stream of
// PCM samples to play. It keeps its format and counts the frames written; nothing is heard.
using System;
using Android.Runtime;

namespace Android.Media
{
    [Register("android/media/AudioTrack", DoNotGenerateAcw = true)]
    public class AudioTrack : Java.Lang.Object
    {
        /// <summary>
        /// AudioTrack.ERROR_BAD_VALUE, what GetMinBufferSize gives for a format it can't play.
        /// </summary>
        const int ErrorBadValue = -2;

        readonly int channelCount;
        long framesWritten;

        public AudioTrack(Stream streamType, int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat, int bufferSizeInBytes, AudioTrackMode mode)
        {
            if (sampleRateInHz <= 0 || bufferSizeInBytes <= 0)
            {
                throw new ArgumentException("Invalid audio track: sample rate " + sampleRateInHz + ", buffer size " + bufferSizeInBytes);
            }
            channelCount = ChannelCount(channelConfig);
        }

        /// <summary>
        /// The smallest buffer that holds 20 ms of the format, or ERROR_BAD_VALUE.
        /// </summary>
        public static int GetMinBufferSize(int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat)
        {
            if (sampleRateInHz < 4000 || sampleRateInHz > 192000 || audioFormat != Encoding.Pcm16bit)
            {
                return ErrorBadValue;
            }
            return sampleRateInHz / 50 * ChannelCount(channelConfig) * 2;
        }

        /// <summary>
        /// Starts playing what is written; nothing is heard.
        /// </summary>
        public void Play()
        {
        }

        /// <summary>
        /// Stops playing.
        /// </summary>
        public void Stop()
        {
        }

        /// <summary>
        /// Frees the track's audio resources.
        /// </summary>
        public void Release()
        {
        }

        /// <summary>
        /// Takes sizeInShorts samples from offsetInShorts; gives how many it took.
        /// </summary>
        public int Write(short[] audioData, int offsetInShorts, int sizeInShorts)
        {
            if (audioData == null || offsetInShorts < 0 || sizeInShorts < 0 || offsetInShorts + sizeInShorts > audioData.Length)
            {
                return ErrorBadValue;
            }
            framesWritten += sizeInShorts / channelCount;
            return sizeInShorts;
        }

        static int ChannelCount(ChannelOut channelConfig)
        {
            return channelConfig == ChannelOut.Mono ? 1 : 2;
        }
    }
}

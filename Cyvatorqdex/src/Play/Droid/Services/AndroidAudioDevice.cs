/*
 * Plays mono 16-bit PCM at 44100 Hz through a streaming AudioTrack that starts at construction.
 * writeSamples turns float samples into shorts in a reused buffer and writes them.
 */
using Android.Media;

namespace Cyvator.qdex.Play.Droid.Services
{
    public class AndroidAudioDevice
    {
        private AudioTrack track;
        /// <summary>
        /// fillBuffer grows this when a call passes more than 1024 samples, and it never shrinks.
        /// </summary>
        private short[] buffer = new short[1024];

        public AndroidAudioDevice()
        {
            var bufferSize = AudioTrack.GetMinBufferSize(44100, ChannelOut.Mono, Android.Media.Encoding.Pcm16bit);
            track = new AudioTrack(Stream.Music, 44100, ChannelOut.Mono, Android.Media.Encoding.Pcm16bit, bufferSize, AudioTrackMode.Stream);
            track.Play();
        }

        public void writeSamples(float[] samples)
        {
            fillBuffer(samples);
            // Writes only the first samples.Length entries, because the buffer may still be longer
            // from an earlier call.
            track.Write(buffer, 0, samples.Length);
        }

        /// <summary>
        /// Stops the track and frees it; the device can't be written to afterwards.
        /// </summary>
        public void release()
        {
            track.Stop();
            track.Release();
        }

        private void fillBuffer(float[] samples)
        {
            if (buffer.Length < samples.Length)
            {
                buffer = new short[samples.Length];
            }

            for (var i = 0; i < samples.Length; i++)
            {
                // Scales by 32767 and truncates, so 0.5 becomes 16383.
                buffer[i] = (short)(samples[i] * short.MaxValue);
            }
        }
    }
}

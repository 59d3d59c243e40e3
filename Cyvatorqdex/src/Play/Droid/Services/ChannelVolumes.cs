using System;

namespace Cyvator.qdex.Play.Droid.Services
{
    /// <summary>
    /// The left and right channel volumes.
    /// </summary>
    public struct ChannelVolumes
    {
        /// <summary>
        /// The left channel volume.
        /// </summary>
        public float LeftVolume;

        /// <summary>
        /// The right channel volume.
        /// </summary>
        public float RightVolume;

        /// <summary>
        /// Initialises a new instance of the ChannelVolumes struct.
        /// </summary>
        /// <param name="leftVolume">The left volume.</param>
        /// <param name="rightVolume">The right volume.</param>
        public ChannelVolumes(float leftVolume, float rightVolume)
        {
            LeftVolume = leftVolume;
            RightVolume = rightVolume;
        }

        /// <summary>
        /// Gets a ChannelVolumes instance for a volume and pan.
        /// </summary>
        /// <param name="volume">The volume (0..100).</param>
        /// <param name="pan">The pan (-100..100).</param>
        /// <returns>The channel volumes.</returns>
        public static ChannelVolumes Get(float volume, float pan)
        {
            // Pan attenuates only the opposite channel; the near side keeps full volume.
            var channelVolumes = new ChannelVolumes(volume, volume);

            if (pan < 0)
            {
                // Example: volume 80, pan -50 gives left 80 and right 80 * 0.5 = 40.
                channelVolumes.RightVolume *= 1 - Math.Abs(pan / 100);
            }
            else if (pan > 0)
            {
                channelVolumes.LeftVolume *= 1 - Math.Abs(pan / 100);
            }

            return channelVolumes;
        }
    }
}

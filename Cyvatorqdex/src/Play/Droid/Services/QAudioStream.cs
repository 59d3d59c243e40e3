using System;
using Android.Media;
using Cyvator.qdex.Core.Services;
using Unity;

namespace Cyvator.qdex.Play.Droid.Services
{
    /// <summary>
    /// Android Audio stream - uses instances of AudioClip from a SoundPool.
    /// </summary>
    public class QAudioStream : QAudioStreamBase
    {
        /// <summary>
        /// The native stream ID.
        /// </summary>
        public int NativeStreamId { get; private set; }

        private SoundPool soundPool;
        private QAudioClip nativeAudioClip;
        /// <summary>
        /// SoundPool cannot be asked whether a stream plays, so this follows the calls made on it.
        /// </summary>
        private bool isPlaying;

        /// <summary>
        /// Initialises a new instance of the QAudioStream class.
        /// </summary>
        /// <param name="audioClip">The audio clip.</param>
        /// <param name="settings">The stream settings.</param>
        public QAudioStream(IQAudioClip audioClip, Cyvator.qdex.Core.QAudioStreamSettings settings = null) : base(audioClip)
        {
            // Settings are taken as given here; the clamping in the property setters is skipped.
            if (settings != null)
            {
                volume = settings.Volume;
                pan = settings.Pan;
                playbackRate = settings.PlaybackRate;
                numLoops = settings.NumLoops;
            }
            else
            {
                // Defaults: full volume, centred, normal speed, played once.
                volume = 100f;
                pan = 0f;
                playbackRate = 100f;
                numLoops = 0;
            }

            // Only Android clips play; for any other clip type soundPool stays null and the
            // control methods below will fail.
            nativeAudioClip = audioClip as QAudioClip;

            if (nativeAudioClip != null)
            {
                var audioService = Cyvator.qdex.Core.QContext.Container.Resolve<IQAudioService>() as QAudioService;
                soundPool = audioService.SoundPool;
            }
        }

        /// <summary>
        /// Finalises an instance of the QAudioStream class.
        /// </summary>
        ~QAudioStream()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the QAudioStream and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            soundPool = null;
            nativeAudioClip = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Plays the audio stream.
        /// </summary>
        public override void Play()
        {
            if (nativeAudioClip != null && Clip.IsLoaded)
            {
                PlayClip();
            }
            else
            {
                // Wait for clip to complete loading before playing
                PlayOnLoad = true;
            }
        }

        private void PlayClip()
        {
            var channelVolumes = ChannelVolumes.Get(Volume, Pan);
            // Stops the previous native stream first so replaying never layers two instances.
            soundPool.Stop(NativeStreamId);

            if (nativeAudioClip != null)
            {
                NativeStreamId = soundPool.Play(
                    nativeAudioClip.NativeSoundId,
                    channelVolumes.LeftVolume / 100,
                    channelVolumes.RightVolume / 100,
                    priority: 1,
                    loop: NumLoops,
                    rate: PlaybackRate / 100
                );
                isPlaying = true;
            }
        }

        /// <summary>
        /// Pauses the audio stream.
        /// </summary>
        public override void Pause()
        {
            soundPool.Pause(NativeStreamId);
            isPlaying = false;
        }

        /// <summary>
        /// Resumes the audio stream.
        /// </summary>
        public override void Resume()
        {
            soundPool.Resume(NativeStreamId);
            isPlaying = true;
        }

        /// <summary>
        /// Stops the audio stream.
        /// </summary>
        public override void Stop()
        {
            soundPool.Stop(NativeStreamId);
            isPlaying = false;
        }

        public override bool IsPlaying => isPlaying;

        /// <summary>
        /// Gets or sets the number of loops.
        /// </summary>
        /// <value>The number of loops.</value>
        public override int NumLoops
        {
            get => numLoops;
            set
            {
                if (numLoops != value)
                {
                    numLoops = value;

                    // Anything below -1 becomes -1, meaning loop forever.
                    if (numLoops < -1)
                    {
                        numLoops = -1;
                    }

                    // Changing loops stops the current native stream; the new count applies to the
                    // next Play.
                    Stop();
                    soundPool.SetLoop(NativeStreamId, NumLoops);
                }
            }
        }

        /// <summary>
        /// Gets or sets the pan.
        /// </summary>
        /// <value>The pan.</value>
        public override float Pan
        {
            get => pan;
            set
            {
                // Changes smaller than 0.0001 are ignored to avoid redundant native calls.
                if (Math.Abs(pan - value) > 0.0001f)
                {
                    pan = value;

                    if (pan < -100f)
                    {
                        pan = -100f;
                    }
                    else if (pan > 100f)
                    {
                        pan = 100f;
                    }

                    var channelVolumes = ChannelVolumes.Get(Volume, Pan);
                    soundPool.SetVolume(NativeStreamId, channelVolumes.LeftVolume / 100f, channelVolumes.RightVolume / 100f);
                }
            }
        }

        /// <summary>
        /// Gets or sets the playback rate.
        /// </summary>
        /// <value>The playback rate.</value>
        public override float PlaybackRate
        {
            get => playbackRate;
            set
            {
                if (Math.Abs(playbackRate - value) > 0.0001f)
                {
                    playbackRate = value;

                    // Clamped to 50..200 percent, that is 0.5x to 2x speed.
                    if (playbackRate < 50f)
                    {
                        playbackRate = 50f;
                    }
                    else if (playbackRate > 200f)
                    {
                        playbackRate = 200f;
                    }

                    soundPool.SetRate(NativeStreamId, PlaybackRate / 100f);
                }
            }
        }

        /// <summary>
        /// Gets or sets the volume.
        /// </summary>
        /// <value>The volume.</value>
        public override float Volume
        {
            get => volume;
            set
            {
                if (Math.Abs(volume - value) > 0.0001f)
                {
                    volume = value;

                    if (volume < 0f)
                    {
                        volume = 0f;
                    }
                    else if (volume > 100f)
                    {
                        volume = 100f;
                    }

                    var channelVolumes = ChannelVolumes.Get(Volume, Pan);
                    soundPool.SetVolume(NativeStreamId, channelVolumes.LeftVolume / 100f, channelVolumes.RightVolume / 100f);
                }
            }
        }
    }
}

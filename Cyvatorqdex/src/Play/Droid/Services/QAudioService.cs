using System;
using System.Collections.Generic;
using System.Threading;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Services;
using Unity;

namespace Cyvator.qdex.Play.Droid.Services
{
    /// <summary>
    /// Android Audio service.
    /// </summary>
    public class QAudioService : QAudioServiceBase
    {
        public static QAudioService Instance => instance.Value;
        /// <summary>
        /// The singleton is created lazily on first use, and the creation primes the SoundPool by
        /// loading, playing at zero volume and unloading a bundled clip before the instance is
        /// handed out.
        /// </summary>
        private static readonly System.Lazy<QAudioService> instance = new System.Lazy<QAudioService>(() =>
        {
            var service = new QAudioService();
            var okSoundId = service.SoundPool.Load(QAndroidContext.CurrentContext, Resource.Raw.ok, 0);
            // Plays sound ID 0 with both channel volumes at 0, so nothing is heard even if a
            // stream starts.
            service.SoundPool.Play(0, 0f, 0f, 0, 0, 1f);
            // Unloads immediately; the primed clip is never kept in the pool.
            service.SoundPool.Unload(okSoundId);
            return service;
        });


        /// <summary>
        /// The android SoundPool.
        /// </summary>
        public SoundPool SoundPool { get; private set; }

        /// <summary>
        /// Initialises a new instance of the QAudioService class.
        /// </summary>
        private QAudioService() : base()
        {
            // Resolved from the container during construction, so the task service must be
            // registered before Instance is first read.
            taskService = QContext.Container.Resolve<IQTaskService>();

            // SoundPool.Builder and AudioAttributes exist only from Lollipop; older devices use
            // the deprecated constructor with the Music stream.
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.Lollipop)
            {
                // Android 5.0+
                using (var soundPoolBuilder = new SoundPool.Builder())
                {
                    using (var attributesBuilder = new AudioAttributes.Builder())
                    {
                        attributesBuilder.SetContentType(AudioContentType.Music);
                        attributesBuilder.SetUsage(AudioUsageKind.Media);
                        soundPoolBuilder.SetAudioAttributes(attributesBuilder.Build());
                        // At most 16 sounds play at once on both paths; beyond that SoundPool
                        // drops streams by priority.
                        soundPoolBuilder.SetMaxStreams(NumChannels);
                        SoundPool = soundPoolBuilder.Build();
                    }
                }
            }
            else
            {
                // Android 4.x
                SoundPool = new SoundPool(NumChannels, Stream.Music, 0);
            }
        }

        /// <summary>
        /// Finalises an instance of the QAudioService class.
        /// </summary>
        ~QAudioService()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the QAudioService and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Reset runs before the pool is released, and Dispose runs from the finalizer too, so
            // this path must tolerate a partly torn-down service.
            Reset();

            if (SoundPool != null)
            {
                SoundPool.Release();
                SoundPool.Dispose();
                SoundPool = null;
            }
            
            base.Dispose(disposing);
        }

        /// <summary>
        /// Loads an audio clip.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <returns>An audio clip identifier.</returns>
        public override IQAudioClipId Load(string uri)
        {
            IQAudioClip audioClip = new QAudioClip(uri);
            // The clip is registered under its SoundId before Load starts, so a load completion
            // can already find it; only a weak reference is kept, so the caller must hold the
            // returned clip or it may be collected.
            clips.Add(audioClip.SoundId, new WeakReference<IQAudioClip>(audioClip));
            audioClip.Load();
            return audioClip;
        }

        /// <summary>
        /// Called when a clip finishes loading; starts every still-referenced stream of that clip
        /// that asked to play before the clip was ready.
        /// </summary>
        public void PlayAwaitingStreams(IQAudioClip audioClip)
        {
            streams.Values.ForEach(streamRef =>
            {
                if (streamRef.TryGetTarget(out IQAudioStream stream) &&
                    stream.Clip == audioClip &&
                    stream.PlayOnLoad)
                {
                    stream.Play();
                }
            });
        }
        
        /// <summary>
        /// Plays an audio stream.
        /// </summary>
        /// <param name="audioClipId">The audio clip identifier.</param>
        /// <param name="settings">The stream settings.</param>
        /// <returns>An audio stream identifier.</returns>
        public override IQAudioStreamId Play(IQAudioClipId audioClipId, QAudioStreamSettings settings = null)
        {
            IQAudioClip clip = GetAudioClip(audioClipId);

            // An unknown or collected clip ID returns null rather than throwing.
            if (clip == null)
            {
                return null;
            }

            IQAudioStream stream = new QAudioStream(clip, settings);
            // Stored weakly, like clips; the returned stream must be kept alive by the caller.
            streams.Add(stream.StreamId, new WeakReference<IQAudioStream>(stream));
            stream.Play();

            return stream;
        }

        /// <summary>
        /// Plays an audio track from a URI.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="settings">The track settings.</param>
        /// <returns>An audio track identifier.</returns>
        public override IQAudioTrackId Play(string uri, QAudioTrackSettings settings = null)
        {
            // A null URI returns null instead of creating a track.
            if (uri == null)
            {
                return null;
            }

            IQAudioTrack track = new QAudioTrack(uri, settings);
            tracks.Add(track.TrackId, new WeakReference<IQAudioTrack>(track));
            track.Play();

            return track;
        }

        /// <summary>
        /// Plays sequential audio tracks.
        /// </summary>
        /// <param name="uris">An enumerable of URI strings to play in sequence.</param>
        /// <param name="settings">The track settings</param>
        /// <returns>An audio track identifier.</returns>
        public override IQAudioTrackId PlayInSequence(IEnumerable<string> uris, QAudioTrackSettings settings = null)
        {
            // A null sequence returns null; an empty sequence is still passed on to the track.
            if (uris == null)
            {
                return null;
            }

            IQAudioTrack track = new QAudioTrack(uris, settings);
            tracks.Add(track.TrackId, new WeakReference<IQAudioTrack>(track));
            track.PlayInSequence();

            return track;
        }

        /// <summary>
        /// Percentage used for the tone pitch: 100 gives 440 Hz, 50 gives 220 Hz. Read on every
        /// buffer, so changes take effect while the tone runs.
        /// </summary>
        public float PlaybackRate { get; set; } = 100f;

        /// <summary>
        /// Starts a 440 Hz sine tone on a background task and returns its ID. The tone runs until
        /// the task service cancels that ID, then its audio track is stopped and released. A tone
        /// whose ID was cancelled before its task looked up the cancellation source finds none, and
        /// ends at once.
        /// </summary>
        public override string PlayTone(int numSamples, Action action, params object[] args)
        {
            var toneId = Guid.NewGuid().ToString();
            toneIds.Add(toneId);

            taskService.AddTask(toneId, () =>
            {
                float angle = 0;
                var audioDevice = new AndroidAudioDevice();
                var samples = new float[numSamples];

                var cts = taskService.GetCancellationTokenSource(toneId);

                while (cts != null && !cts.IsCancellationRequested)
                {
                    // With PlaybackRate 100: 440 * 1 = 440 Hz; step per sample = 2π * 440 / 44100
                    // ≈ 0.0627 radians.
                    var adjustedFrequency = 440.0f * (PlaybackRate / 100f);
                    var angularFrequency = (float)(2 * Math.PI) * adjustedFrequency / 44100;
                    // fill sample array
                    for (var i = 0; i < numSamples; ++i)
                    {
                        samples[i] = (float) Math.Sin(angle);
                        // The angle carries over between buffers so the waveform stays continuous
                        // at buffer boundaries.
                        angle += angularFrequency;
                    }

                    audioDevice.writeSamples(samples);
                    Thread.Sleep(1);
                }

                audioDevice.release();
            });

            return toneId;
        }
    }
}

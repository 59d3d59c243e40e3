// Stands in for Android.Media.SoundPool of Xamarin's Mono.Android (android.media.SoundPool): short sounds
// loaded ahead and played on streams. Loading reads the sound and raises LoadComplete on the UI loop; a
// played stream keeps its volume, rate, loop count and pause state until it ends (after the sound's
// duration, its loops and its rate), is stopped, or is pushed out by a newer stream when all are busy.
// Nothing is heard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Media
{
    [Register("android/media/SoundPool", DoNotGenerateAcw = true)]
    public class SoundPool : Java.Lang.Object
    {
        readonly object sync = new object();
        readonly Dictionary<int, MediaSource> samples = new Dictionary<int, MediaSource>();
        readonly List<PlayingStream> streams = new List<PlayingStream>();
        readonly int maxStreams;
        int nextSampleId = 1;
        int nextStreamId = 1;

        public SoundPool(int maxStreams, Stream streamType, int srcQuality)
        {
            if (maxStreams <= 0)
            {
                throw new ArgumentException("maxStreams must be > 0");
            }
            this.maxStreams = maxStreams;
        }

        public event EventHandler<LoadCompleteEventArgs> LoadComplete;

        /// <summary>
        /// Loads a raw resource of the app; gives the sample's id.
        /// </summary>
        public int Load(Context context, int resId, int priority)
        {
            return Add(MediaSource.ReadResource(resId));
        }

        /// <summary>
        /// Loads the sound at a file path (or file: URI) on another thread; gives the sample's id, or 0
        /// when the file can't be read (then no LoadComplete follows).
        /// </summary>
        public Task<int> LoadAsync(string path, int priority)
        {
            // As on Android, LoadComplete comes after the load has handed back the sample's id.
            Task<int> load = Task.Run(() =>
            {
                MediaSource source;
                try
                {
                    if (MediaSource.LocalPath(path) == null)
                    {
                        return 0;
                    }
                    source = MediaSource.Read(path);
                }
                catch (IOException)
                {
                    return 0;
                }
                catch (UnauthorizedAccessException)
                {
                    return 0;
                }
                return Store(source);
            });
            load.ContinueWith(done =>
            {
                if (done.Result != 0)
                {
                    RaiseLoadComplete(done.Result);
                }
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
            return load;
        }

        int Add(MediaSource source)
        {
            int sampleId = Store(source);
            RaiseLoadComplete(sampleId);
            return sampleId;
        }

        int Store(MediaSource source)
        {
            lock (sync)
            {
                int sampleId = nextSampleId++;
                samples[sampleId] = source;
                return sampleId;
            }
        }

        void RaiseLoadComplete(int sampleId)
        {
            Looper.MainLooper.Enqueue(() =>
            {
                EventHandler<LoadCompleteEventArgs> handler = LoadComplete;
                if (handler != null)
                {
                    handler(this, new LoadCompleteEventArgs(sampleId));
                }
            }, 0);
        }

        public bool Unload(int soundID)
        {
            lock (sync)
            {
                streams.RemoveAll(stream => stream.SampleId == soundID);
                return samples.Remove(soundID);
            }
        }

        /// <summary>
        /// Plays a loaded sample (loop -1 for ever, else the number of repeats); gives the stream's
        /// id, or 0 when the sample isn't loaded.
        /// </summary>
        public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate)
        {
            lock (sync)
            {
                MediaSource source;
                if (!samples.TryGetValue(soundID, out source))
                {
                    return 0;
                }
                streams.RemoveAll(stream => stream.HasEnded);
                if (streams.Count >= maxStreams)
                {
                    streams.RemoveAt(0);
                }
                PlayingStream playing = new PlayingStream(nextStreamId++, soundID, source.DurationMs);
                playing.LeftVolume = leftVolume;
                playing.RightVolume = rightVolume;
                playing.Loop = loop;
                playing.Rate = rate;
                streams.Add(playing);
                return playing.StreamId;
            }
        }

        public void Pause(int streamID)
        {
            Find(streamID, stream => stream.Pause());
        }

        public void Resume(int streamID)
        {
            Find(streamID, stream => stream.Resume());
        }

        public void Stop(int streamID)
        {
            lock (sync)
            {
                streams.RemoveAll(stream => stream.StreamId == streamID);
            }
        }

        public void SetLoop(int streamID, int loop)
        {
            Find(streamID, stream => stream.Loop = loop);
        }

        public void SetRate(int streamID, float rate)
        {
            Find(streamID, stream => stream.Rate = rate);
        }

        public void SetVolume(int streamID, float leftVolume, float rightVolume)
        {
            Find(streamID, stream =>
            {
                stream.LeftVolume = leftVolume;
                stream.RightVolume = rightVolume;
            });
        }

        /// <summary>
        /// Stops every stream and forgets every sample.
        /// </summary>
        public void Release()
        {
            lock (sync)
            {
                streams.Clear();
                samples.Clear();
            }
        }

        void Find(int streamID, Action<PlayingStream> change)
        {
            lock (sync)
            {
                PlayingStream stream = streams.FirstOrDefault(s => s.StreamId == streamID && !s.HasEnded);
                if (stream != null)
                {
                    change(stream);
                }
            }
        }

        /// <summary>
        /// A sample playing on a stream; it ends once its duration, its repeats and its rate have run
        /// out (a sample of unknown duration, or one looping for ever, plays until stopped).
        /// </summary>
        sealed class PlayingStream
        {
            readonly int durationMs;
            long startedAt;
            long pausedAt = -1;
            float rate;

            public PlayingStream(int streamId, int sampleId, int durationMs)
            {
                StreamId = streamId;
                SampleId = sampleId;
                this.durationMs = durationMs;
                startedAt = Looper.UptimeMillis;
            }

            public int StreamId { get; }

            public int SampleId { get; }

            public float LeftVolume { get; set; }

            public float RightVolume { get; set; }

            public int Loop { get; set; }

            public float Rate
            {
                get { return rate; }
                set { rate = Math.Max(0.5f, Math.Min(2f, value)); }
            }

            public bool HasEnded
            {
                get
                {
                    if (durationMs < 0 || Loop < 0)
                    {
                        return false;
                    }
                    long now = pausedAt >= 0 ? pausedAt : Looper.UptimeMillis;
                    return (now - startedAt) * rate >= (long) durationMs * (Loop + 1);
                }
            }

            public void Pause()
            {
                if (pausedAt < 0)
                {
                    pausedAt = Looper.UptimeMillis;
                }
            }

            public void Resume()
            {
                if (pausedAt >= 0)
                {
                    startedAt += Looper.UptimeMillis - pausedAt;
                    pausedAt = -1;
                }
            }
        }

        public class LoadCompleteEventArgs : EventArgs
        {
            public LoadCompleteEventArgs(int sampleId)
            {
                SampleId = sampleId;
            }

            public int SampleId { get; }
        }

        [Register("android/media/SoundPool$Builder", DoNotGenerateAcw = true)]
        public class Builder : Java.Lang.Object
        {
            int maxStreams = 1;
            AudioAttributes audioAttributes;

            public Builder()
            {
            }

            public Builder SetMaxStreams(int maxStreams)
            {
                if (maxStreams <= 0)
                {
                    throw new ArgumentException("Strictly positive value required for the maximum number of streams");
                }
                this.maxStreams = maxStreams;
                return this;
            }

            public Builder SetAudioAttributes(AudioAttributes attributes)
            {
                if (attributes == null)
                {
                    throw new ArgumentException("Invalid null AudioAttributes");
                }
                audioAttributes = attributes;
                return this;
            }

            public SoundPool Build()
            {
                return new SoundPool(maxStreams, Stream.Music, 0);
            }
        }
    }
}

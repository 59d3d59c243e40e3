// Stands in for Android.Media.MediaPlayer of Xamarin's Mono.Android (android.media.MediaPlayer): plays a
// sound or a video from a URI. Preparing reads the media on another thread (its duration and video size)
// and raises Prepared on the UI loop; once started, the position runs with the clock at the playback
// speed, and Completion is raised on the UI loop when it reaches the end (unless looping). Playback
// parameters act as Android documents them (a zero speed pauses). Nothing is heard or shown.
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Media
{
    [Register("android/media/MediaPlayer", DoNotGenerateAcw = true)]
    public class MediaPlayer : Java.Lang.Object
    {
        readonly object sync = new object();
        string dataSource;
        MediaSource media;
        float speed = 1f;
        float leftVolume = 1f;
        float rightVolume = 1f;
        bool looping;
        bool playing;
        bool completed;
        int position;
        long startedAt;
        int playGeneration;

        public MediaPlayer()
        {
        }

        public event EventHandler Prepared;

        public event EventHandler Completion;

        /// <summary>
        /// The length in milliseconds, or -1 before preparing or when the format doesn't tell.
        /// </summary>
        public int Duration
        {
            get
            {
                lock (sync)
                {
                    return media != null ? media.DurationMs : -1;
                }
            }
        }

        public int VideoWidth
        {
            get
            {
                lock (sync)
                {
                    return media != null ? media.VideoWidth : 0;
                }
            }
        }

        public int VideoHeight
        {
            get
            {
                lock (sync)
                {
                    return media != null ? media.VideoHeight : 0;
                }
            }
        }

        public bool IsPlaying
        {
            get
            {
                lock (sync)
                {
                    return playing;
                }
            }
        }

        /// <summary>
        /// The playback position in milliseconds.
        /// </summary>
        public int CurrentPosition
        {
            get
            {
                lock (sync)
                {
                    return Position();
                }
            }
        }

        public bool Looping
        {
            get
            {
                lock (sync)
                {
                    return looping;
                }
            }
            set
            {
                lock (sync)
                {
                    position = Position();
                    startedAt = Looper.UptimeMillis;
                    looping = value;
                    ScheduleCompletion();
                }
            }
        }

        public PlaybackParams PlaybackParams
        {
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                lock (sync)
                {
                    // As on Android: a zero speed keeps the previous one, which Start resumes, and once
                    // prepared it pauses; a non-zero speed once prepared starts playing.
                    if (value.Speed == 0f)
                    {
                        if (media != null)
                        {
                            Pause();
                        }
                        return;
                    }
                    position = Position();
                    startedAt = Looper.UptimeMillis;
                    speed = value.Speed;
                    if (media != null && !playing)
                    {
                        Start();
                    }
                    else
                    {
                        ScheduleCompletion();
                    }
                }
            }
        }

        public void SetDataSource(Context context, Android.Net.Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            lock (sync)
            {
                if (dataSource != null)
                {
                    throw new InvalidOperationException("The data source is already set.");
                }
                dataSource = uri.ToString();
            }
        }

        /// <summary>
        /// Reads the media on another thread; Prepared follows on the UI loop once it is read.
        /// </summary>
        public void PrepareAsync()
        {
            string source;
            lock (sync)
            {
                if (dataSource == null)
                {
                    throw new InvalidOperationException("PrepareAsync called without a data source.");
                }
                source = dataSource;
            }
            Task.Run(() =>
            {
                MediaSource read = MediaSource.Read(source);
                lock (sync)
                {
                    if (dataSource != source)
                    {
                        return;
                    }
                    media = read;
                }
                Looper.MainLooper.Enqueue(() =>
                {
                    EventHandler handler = Prepared;
                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
                }, 0);
            });
        }

        public void Start()
        {
            lock (sync)
            {
                if (media == null)
                {
                    throw new InvalidOperationException("Start called before the player was prepared.");
                }
                if (!playing)
                {
                    // Started again once played to the end, it plays from the start.
                    if (completed)
                    {
                        position = 0;
                        completed = false;
                    }
                    playing = true;
                    startedAt = Looper.UptimeMillis;
                    ScheduleCompletion();
                }
            }
        }

        public void Pause()
        {
            lock (sync)
            {
                position = Position();
                playing = false;
                playGeneration++;
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                playing = false;
                completed = false;
                position = 0;
                playGeneration++;
            }
        }

        public void SeekTo(int msec)
        {
            lock (sync)
            {
                int duration = media != null ? media.DurationMs : -1;
                position = Math.Max(0, duration >= 0 ? Math.Min(msec, duration) : msec);
                completed = false;
                startedAt = Looper.UptimeMillis;
                ScheduleCompletion();
            }
        }

        public void SetVolume(float leftVolume, float rightVolume)
        {
            lock (sync)
            {
                this.leftVolume = leftVolume;
                this.rightVolume = rightVolume;
            }
        }

        /// <summary>
        /// Lets go of the media; the player can't be used after.
        /// </summary>
        public void Release()
        {
            lock (sync)
            {
                playing = false;
                playGeneration++;
                media = null;
                dataSource = null;
            }
        }

        int Position()
        {
            if (!playing)
            {
                return position;
            }
            long current = position + (long) ((Looper.UptimeMillis - startedAt) * speed);
            int duration = media != null ? media.DurationMs : -1;
            if (duration > 0)
            {
                current = looping ? current % duration : Math.Min(current, duration);
            }
            return (int) current;
        }

        /// <summary>
        /// Queues the end of playback for when the position reaches the duration; a later pause, seek
        /// or change of speed replaces it.
        /// </summary>
        void ScheduleCompletion()
        {
            int generation = ++playGeneration;
            int duration = media != null ? media.DurationMs : -1;
            if (!playing || looping || duration < 0 || speed <= 0f)
            {
                return;
            }
            long delay = (long) Math.Ceiling((duration - position) / speed);
            Looper.MainLooper.Enqueue(() =>
            {
                lock (sync)
                {
                    if (generation != playGeneration)
                    {
                        return;
                    }
                    playing = false;
                    completed = true;
                    position = duration;
                }
                EventHandler handler = Completion;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }, delay);
        }
    }
}

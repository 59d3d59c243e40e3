// Stands in for Android.Widget.VideoView of Xamarin's Mono.Android (android.widget.VideoView): a view that
// plays a video through a MediaPlayer, as Android's does: setting the URI prepares it, and Prepared and
// Completion come from the player. Nothing is shown or heard.
using System;
using Android.Content;
using Android.Media;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    [Register("android/widget/VideoView", DoNotGenerateAcw = true)]
    public class VideoView : View
    {
        MediaPlayer player;
        bool prepared;
        bool startWhenPrepared;
        int seekWhenPrepared;

        public VideoView(Context context)
            : base(context)
        {
        }

        public VideoView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected VideoView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public event EventHandler Prepared;

        public event EventHandler Completion;

        /// <summary>
        /// The video's length in milliseconds, or -1 until it is prepared.
        /// </summary>
        public int Duration
        {
            get { return prepared ? player.Duration : -1; }
        }

        public int CurrentPosition
        {
            get { return prepared ? player.CurrentPosition : 0; }
        }

        public bool IsPlaying
        {
            get { return prepared && player.IsPlaying; }
        }

        /// <summary>
        /// The video last opened, or null.
        /// </summary>
        internal Android.Net.Uri VideoUri { get; private set; }

        /// <summary>
        /// Opens the video: a new player reads it, and Prepared follows on the UI loop.
        /// </summary>
        public void SetVideoURI(Android.Net.Uri uri)
        {
            Release();
            VideoUri = uri;
            seekWhenPrepared = 0;
            startWhenPrepared = false;
            player = new MediaPlayer();
            player.Prepared += PlayerPrepared;
            player.Completion += PlayerCompletion;
            player.SetDataSource(Context, uri);
            player.PrepareAsync();
        }

        public void Start()
        {
            if (prepared)
            {
                player.Start();
            }
            startWhenPrepared = true;
        }

        public void Pause()
        {
            if (prepared && player.IsPlaying)
            {
                player.Pause();
            }
            startWhenPrepared = false;
        }

        public void SeekTo(int msec)
        {
            if (prepared)
            {
                player.SeekTo(msec);
                seekWhenPrepared = 0;
            }
            else
            {
                seekWhenPrepared = msec;
            }
        }

        public void StopPlayback()
        {
            if (player != null)
            {
                player.Stop();
            }
            Release();
            startWhenPrepared = false;
        }

        void Release()
        {
            if (player == null)
            {
                return;
            }
            player.Prepared -= PlayerPrepared;
            player.Completion -= PlayerCompletion;
            player.Release();
            player = null;
            prepared = false;
        }

        void PlayerPrepared(object sender, EventArgs e)
        {
            prepared = true;
            EventHandler handler = Prepared;
            if (handler != null)
            {
                // As in Xamarin, the player is the sender.
                handler(sender, EventArgs.Empty);
            }
            if (seekWhenPrepared != 0)
            {
                SeekTo(seekWhenPrepared);
            }
            if (startWhenPrepared)
            {
                Start();
            }
        }

        void PlayerCompletion(object sender, EventArgs e)
        {
            startWhenPrepared = false;
            EventHandler handler = Completion;
            if (handler != null)
            {
                handler(sender, EventArgs.Empty);
            }
        }
    }
}

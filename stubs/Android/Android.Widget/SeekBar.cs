// Stands in for Android.Widget.SeekBar of Xamarin's Mono.Android (android.widget.SeekBar): a progress bar
// the user drags. Changing the progress raises ProgressChanged; the host's drag (SlideTo) raises
// ProgressChanged from the user and StopTrackingTouch, as a drag on Android does.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
    [Register("android/widget/SeekBar", DoNotGenerateAcw = true)]
    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context)
            : base(context)
        {
        }

        public SeekBar(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected SeekBar(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;

        /// <summary>
        /// The user drags the thumb to a progress: the progress changes from the user, then tracking
        /// stops.
        /// </summary>
        internal void SlideTo(int value)
        {
            SetProgress(value, true);
            EventHandler<StopTrackingTouchEventArgs> stop = StopTrackingTouch;
            if (stop != null)
            {
                stop(this, new StopTrackingTouchEventArgs(this));
            }
        }

        internal override void OnProgressRefresh(bool fromUser)
        {
            EventHandler<ProgressChangedEventArgs> handler = ProgressChanged;
            if (handler != null)
            {
                handler(this, new ProgressChangedEventArgs(this, Progress, fromUser));
            }
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
            {
                SeekBar = seekBar;
                Progress = progress;
                FromUser = fromUser;
            }

            public SeekBar SeekBar { get; }

            public int Progress { get; }

            public bool FromUser { get; }
        }

        public class StopTrackingTouchEventArgs : EventArgs
        {
            public StopTrackingTouchEventArgs(SeekBar seekBar)
            {
                SeekBar = seekBar;
            }

            public SeekBar SeekBar { get; }
        }
    }
}

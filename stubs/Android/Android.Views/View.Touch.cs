// Stands in for the touch part of Android.Views.View of Xamarin's Mono.Android (android.view.View): the
// host hands a MotionEvent to DispatchTouchEvent, which goes, as on Android, to the touch listener, then
// the Touch handlers, then the view's own OnTouchEvent.
using System;
using Android.Runtime;

namespace Android.Views
{
    public partial class View
    {
        IOnTouchListener onTouchListener;

        /// <summary>
        /// Raised for each touch event; a handler that leaves Handled true (the default, as in
        /// Xamarin) keeps the event from the view's OnTouchEvent.
        /// </summary>
        public event EventHandler<TouchEventArgs> Touch;

        public void SetOnTouchListener(IOnTouchListener l)
        {
            onTouchListener = l;
        }

        /// <summary>
        /// Whether the view has a touch listener or Touch handlers, for the host's taps.
        /// </summary>
        internal bool ListensForTouches
        {
            get { return onTouchListener != null || Touch != null; }
        }

        /// <summary>
        /// Gives the event to the touch listener and the Touch handlers of an enabled view, and to
        /// OnTouchEvent when none of them took it; true when it was taken.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Enabled && onTouchListener != null && onTouchListener.OnTouch(this, e))
            {
                return true;
            }
            EventHandler<TouchEventArgs> handler = Touch;
            if (Enabled && handler != null)
            {
                TouchEventArgs args = new TouchEventArgs(true, e);
                handler(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            return OnTouchEvent(e);
        }

        /// <summary>
        /// A view takes a touch by itself only to click: an enabled view clicks when the finger goes
        /// up on it.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (Enabled && e.Action == MotionEventActions.Up)
            {
                return PerformClick();
            }
            return false;
        }

        [Register("android/view/View$OnTouchListener")]
        public interface IOnTouchListener : IJavaObject
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public MotionEvent Event { get; }

            public bool Handled { get; set; }
        }
    }
}

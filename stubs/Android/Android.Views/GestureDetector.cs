// Stands in for Android.Views.GestureDetector of Xamarin's Mono.Android (android.view.GestureDetector):
// turns the touch events it is given into gestures for its listener: a finger down, a scroll while it
// moves, and a single tap when it lifts without having moved.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.Views
{
    [Register("android/view/GestureDetector", DoNotGenerateAcw = true)]
    public class GestureDetector : Java.Lang.Object
    {
        /// <summary>
        /// How far a finger may move, in pixels, and still tap (Android's touch slop at 2 pixels a dip).
        /// </summary>
        const float TouchSlop = 16f;

        readonly IOnGestureListener listener;
        MotionEvent down;
        float lastX;
        float lastY;
        bool scrolling;

        public GestureDetector(Context context, IOnGestureListener listener)
        {
            this.listener = listener;
        }

        /// <summary>
        /// Reads one touch event; true when the listener took a gesture from it.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    down = e;
                    lastX = e.GetX();
                    lastY = e.GetY();
                    scrolling = false;
                    return listener.OnDown(e);
                case MotionEventActions.Move:
                    if (down == null)
                    {
                        return false;
                    }
                    float distanceX = lastX - e.GetX();
                    float distanceY = lastY - e.GetY();
                    if (!scrolling && Math.Abs(e.GetX() - down.GetX()) < TouchSlop && Math.Abs(e.GetY() - down.GetY()) < TouchSlop)
                    {
                        return false;
                    }
                    scrolling = true;
                    lastX = e.GetX();
                    lastY = e.GetY();
                    return listener.OnScroll(down, e, distanceX, distanceY);
                case MotionEventActions.Up:
                    bool handled = down != null && !scrolling && listener.OnSingleTapUp(e);
                    down = null;
                    return handled;
                case MotionEventActions.Cancel:
                    down = null;
                    return false;
            }
            return false;
        }

        [Register("android/view/GestureDetector$OnGestureListener")]
        public interface IOnGestureListener : IJavaObject
        {
            bool OnDown(MotionEvent e);

            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);

            void OnLongPress(MotionEvent e);

            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);

            void OnShowPress(MotionEvent e);

            bool OnSingleTapUp(MotionEvent e);
        }
    }
}

// Stands in for Android.Views.MotionEvent of Xamarin's Mono.Android (android.view.MotionEvent): one touch
// event, its action and the positions of its pointers, as the host hands it to a view's
// DispatchTouchEvent.
using System;
using Android.Runtime;

namespace Android.Views
{
    [Register("android/view/MotionEvent", DoNotGenerateAcw = true)]
    public sealed class MotionEvent : Java.Lang.Object
    {
        readonly float[] xs;
        readonly float[] ys;

        /// <summary>
        /// An event at one point, or at several for a gesture of more fingers (xs and ys pair up).
        /// </summary>
        internal MotionEvent(MotionEventActions action, float[] xs, float[] ys)
        {
            if (xs == null || ys == null || xs.Length == 0 || xs.Length != ys.Length)
            {
                throw new ArgumentException("A motion event needs one position or more.");
            }
            Action = action;
            this.xs = xs;
            this.ys = ys;
        }

        public MotionEventActions Action { get; }

        public int PointerCount
        {
            get { return xs.Length; }
        }

        public float GetX()
        {
            return xs[0];
        }

        public float GetX(int pointerIndex)
        {
            return xs[pointerIndex];
        }

        public float GetY()
        {
            return ys[0];
        }

        public float GetY(int pointerIndex)
        {
            return ys[pointerIndex];
        }
    }
}

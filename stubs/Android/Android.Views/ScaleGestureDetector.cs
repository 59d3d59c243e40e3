// Stands in for Android.Views.ScaleGestureDetector of Xamarin's Mono.Android
// (android.view.ScaleGestureDetector): turns two-finger touch events into a pinch for its listener: it
// begins when the second finger goes down, scales by the change of the fingers' span as they move, and
// ends when a finger lifts.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.Views
{
    [Register("android/view/ScaleGestureDetector", DoNotGenerateAcw = true)]
    public class ScaleGestureDetector : Java.Lang.Object
    {
        readonly IOnScaleGestureListener listener;
        float previousSpan;
        float currentSpan;

        public ScaleGestureDetector(Context context, IOnScaleGestureListener listener)
        {
            this.listener = listener;
        }

        public bool IsInProgress { get; private set; }

        public float CurrentSpanX { get; private set; }

        public float CurrentSpanY { get; private set; }

        /// <summary>
        /// The span now over the span at the last event (1 when there is none).
        /// </summary>
        public float ScaleFactor
        {
            get { return previousSpan > 0 ? currentSpan / previousSpan : 1f; }
        }

        /// <summary>
        /// Reads one touch event; true while a pinch is going on.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e)
        {
            bool twoFingers = e.PointerCount >= 2;
            switch (e.Action)
            {
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                case MotionEventActions.PointerUp:
                case MotionEventActions.Pointer2Up:
                    if (IsInProgress)
                    {
                        IsInProgress = false;
                        listener.OnScaleEnd(this);
                    }
                    return true;
            }
            if (!twoFingers)
            {
                return true;
            }
            MeasureSpan(e);
            if (!IsInProgress)
            {
                previousSpan = currentSpan;
                IsInProgress = listener.OnScaleBegin(this);
                return true;
            }
            if (e.Action == MotionEventActions.Move && listener.OnScale(this))
            {
                previousSpan = currentSpan;
            }
            return true;
        }

        void MeasureSpan(MotionEvent e)
        {
            CurrentSpanX = Math.Abs(e.GetX(1) - e.GetX(0));
            CurrentSpanY = Math.Abs(e.GetY(1) - e.GetY(0));
            currentSpan = (float) Math.Sqrt(CurrentSpanX * CurrentSpanX + CurrentSpanY * CurrentSpanY);
        }

        [Register("android/view/ScaleGestureDetector$OnScaleGestureListener")]
        public interface IOnScaleGestureListener : IJavaObject
        {
            bool OnScale(ScaleGestureDetector detector);

            bool OnScaleBegin(ScaleGestureDetector detector);

            void OnScaleEnd(ScaleGestureDetector detector);
        }
    }
}

// Stands in for Android.Support.V4.View.GestureDetectorCompat of the Xamarin Android support library
// (android.support.v4.view.GestureDetectorCompat): the platform's gesture detector (taps, scrolls,
// flings) behind the support library's name, as on newer Android versions.
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.View
{
    [Register("android/support/v4/view/GestureDetectorCompat", DoNotGenerateAcw = true)]
    public sealed class GestureDetectorCompat : Java.Lang.Object
    {
        readonly GestureDetector detector;

        public GestureDetectorCompat(Context context, GestureDetector.IOnGestureListener listener)
        {
            detector = new GestureDetector(context, listener);
        }

        public bool OnTouchEvent(MotionEvent e)
        {
            return detector.OnTouchEvent(e);
        }
    }
}

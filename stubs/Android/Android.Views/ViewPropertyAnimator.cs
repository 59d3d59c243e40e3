// Stands in for Android.Views.ViewPropertyAnimator of Xamarin's Mono.Android
// (android.view.ViewPropertyAnimator): animates a view's alpha; the stand-in draws no frames between, so
// the view takes the end value once the duration has passed on the UI loop.
using Android.Runtime;

namespace Android.Views
{
    [Register("android/view/ViewPropertyAnimator", DoNotGenerateAcw = true)]
    public class ViewPropertyAnimator : Java.Lang.Object
    {
        /// <summary>
        /// Android's default duration, 300 ms.
        /// </summary>
        const long DefaultDuration = 300;

        readonly View view;
        float? alpha;
        long duration = DefaultDuration;

        internal ViewPropertyAnimator(View view)
        {
            this.view = view;
        }

        public ViewPropertyAnimator Alpha(float value)
        {
            alpha = value;
            return this;
        }

        public ViewPropertyAnimator SetDuration(long duration)
        {
            this.duration = duration;
            return this;
        }

        public void Start()
        {
            float? end = alpha;
            if (end == null)
            {
                return;
            }
            view.PostDelayed(() => view.Alpha = end.Value, duration);
        }
    }
}

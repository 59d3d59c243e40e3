// Stands in for Android.Support.V7.Widget.ContentFrameLayout of the Xamarin Android support library
// (android.support.v7.widget.ContentFrameLayout): the frame that holds an AppCompat activity's content.
// The stand-in's windows use a plain frame (android:Content), so none is made; the app only tests for it.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Android.Support.V7.Widget
{
    [Register("android/support/v7/widget/ContentFrameLayout", DoNotGenerateAcw = true)]
    public class ContentFrameLayout : FrameLayout
    {
        public ContentFrameLayout(Context context)
            : base(context)
        {
        }

        public ContentFrameLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }
}

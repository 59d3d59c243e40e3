// Stands in for Android.Support.V4.Widget.NestedScrollView of the Xamarin Android support library
// (android.support.v4.widget.NestedScrollView): a scroll view that takes part in nested scrolling. It
// keeps whether nested scrolling is on; the stand-in does not scroll.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Android.Support.V4.Widget
{
    [Register("android/support/v4/widget/NestedScrollView", DoNotGenerateAcw = true)]
    public class NestedScrollView : FrameLayout
    {
        public NestedScrollView(Context context)
            : this(context, null)
        {
        }

        public NestedScrollView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            NestedScrollingEnabled = true;
        }

        protected NestedScrollView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            NestedScrollingEnabled = true;
        }

        public bool NestedScrollingEnabled { get; set; }
    }
}

// Stands in for Android.Views.SoftInput of Xamarin's Mono.Android: how a window makes room for the soft
// keyboard, with Android's values (WindowManager.LayoutParams.SOFT_INPUT_*).
using System;

namespace Android.Views
{
    [Flags]
    public enum SoftInput
    {
        AdjustResize = 16,
    }
}

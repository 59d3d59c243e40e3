// Stands in for Android.Views.MeasureSpecMode of Xamarin's Mono.Android: the modes of a measure spec, with
// Android's values (View.MeasureSpec.UNSPECIFIED, EXACTLY, AT_MOST).
namespace Android.Views
{
    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 1073741824,
        AtMost = -2147483648,
    }
}

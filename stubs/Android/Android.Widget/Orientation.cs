// Stands in for Android.Widget.Orientation of Xamarin's Mono.Android: how a LinearLayout lines up its
// children, with Android's values.
namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }
}

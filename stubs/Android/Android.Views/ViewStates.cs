// Stands in for Android.Views.ViewStates of Xamarin's Mono.Android: a view's visibility, with Android's
// values (View.VISIBLE, INVISIBLE, GONE).
namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }
}

// Stands in for Android.Views.Keycode of Xamarin's Mono.Android: the codes of keys, with Android's values
// (KeyEvent.KEYCODE_*).
namespace Android.Views
{
    public enum Keycode
    {
        Back = 4,
    }
}

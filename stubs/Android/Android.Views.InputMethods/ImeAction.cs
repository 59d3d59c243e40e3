// Stands in for Android.Views.InputMethods.ImeAction of Xamarin's Mono.Android: the editor actions of a
// soft keyboard, with Android's values (EditorInfo.IME_ACTION_*).
namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
        Previous = 7,
    }
}

// Stands in for Android.Content.DialogButtonType of Xamarin's Mono.Android: the buttons of an alert
// dialog, with Android's values (DialogInterface.BUTTON_*).
namespace Android.Content
{
    public enum DialogButtonType
    {
        Neutral = -3,
        Negative = -2,
        Positive = -1,
    }
}

// Stands in for Android.App.Result of Xamarin's Mono.Android: an activity's result code, with Android's
// values (Activity.RESULT_*).
namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }
}

// Stands in for Android.Content.ISharedPreferences of Xamarin's Mono.Android
// (android.content.SharedPreferences): keyed values kept in a file of the app.
using Android.Runtime;

namespace Android.Content
{
    [Register("android/content/SharedPreferences")]
    public interface ISharedPreferences : IJavaObject
    {
        ISharedPreferencesEditor Edit();

        string GetString(string key, string defValue);
    }
}

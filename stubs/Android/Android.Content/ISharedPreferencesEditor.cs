// Stands in for Android.Content.ISharedPreferencesEditor of Xamarin's Mono.Android
// (android.content.SharedPreferences.Editor): changes that Commit writes to the preferences file.
using Android.Runtime;

namespace Android.Content
{
    [Register("android/content/SharedPreferences$Editor")]
    public interface ISharedPreferencesEditor : IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor Remove(string key);

        bool Commit();
    }
}

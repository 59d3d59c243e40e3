// Stands in for Android.Content.ContentResolver of Xamarin's Mono.Android
// (android.content.ContentResolver): the app's access to the device's content providers, here only the
// secure settings (Android.Provider.Settings).
using Android.Runtime;

namespace Android.Content
{
    [Register("android/content/ContentResolver", DoNotGenerateAcw = true)]
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        ContentResolver()
        {
        }
    }
}

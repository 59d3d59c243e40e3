// Stands in for Android.Content.IComponentCallbacks, IComponentCallbacks2 and TrimMemory of Xamarin's
// Mono.Android (android.content.ComponentCallbacks2): what a component hears of the device's
// configuration and memory. Application.RegisterComponentCallbacks registers one.
using Android.Content.Res;
using Android.Runtime;

namespace Android.Content
{
    [Register("android/content/ComponentCallbacks", DoNotGenerateAcw = true)]
    public interface IComponentCallbacks : IJavaObject
    {
        void OnConfigurationChanged(Configuration newConfig);

        void OnLowMemory();
    }

    [Register("android/content/ComponentCallbacks2", DoNotGenerateAcw = true)]
    public interface IComponentCallbacks2 : IComponentCallbacks
    {
        void OnTrimMemory(TrimMemory level);
    }

    /// <summary>
    /// How much memory the app is asked to give back, with Android's values
    /// (ComponentCallbacks2.TRIM_MEMORY_*).
    /// </summary>
    public enum TrimMemory
    {
        UiHidden = 20,
    }
}

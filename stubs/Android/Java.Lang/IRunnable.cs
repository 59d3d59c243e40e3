// Stands in for Java.Lang.IRunnable of Xamarin's Mono.Android (java.lang.Runnable).
using Android.Runtime;

namespace Java.Lang
{
    [Register("java/lang/Runnable")]
    public interface IRunnable : IJavaObject
    {
        void Run();
    }
}

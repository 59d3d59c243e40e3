// Stands in for Android.Runtime.JNINativeWrapper of Xamarin's Mono.Android. On a device it wraps the
// callback that Java calls so that a managed exception becomes a Java one at the native boundary. Here
// Java is managed code too, so the callback is handed back as it is and an exception travels on to the
// Java-side caller like any other.
using System;

namespace Android.Runtime
{
    public static class JNINativeWrapper
    {
        public static Delegate CreateDelegate(Delegate dlg)
        {
            if (dlg == null)
            {
                throw new ArgumentNullException(nameof(dlg));
            }
            return dlg;
        }
    }
}

// Stands in for Android.Runtime.IJavaObject of Xamarin's Mono.Android: a managed object that stands for
// a Java object and carries its JNI handle.
using System;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }
}

// Stands in for Android.OS.IParcelable of Xamarin's Mono.Android (android.os.Parcelable): an object that
// can be kept in a Bundle. The stand-in never writes parcels: a Bundle keeps the object itself.
using Android.Runtime;

namespace Android.OS
{
    [Register("android/os/Parcelable", DoNotGenerateAcw = true)]
    public interface IParcelable : IJavaObject
    {
    }
}

// Stands in for Java.Lang.ClassLoader of Xamarin's Mono.Android (java.lang.ClassLoader): what a Bundle
// reads its parcelables with. The stand-in keeps parcelables as objects, so it only passes it along.
using Android.Runtime;

namespace Java.Lang
{
    [Register("java/lang/ClassLoader", DoNotGenerateAcw = true)]
    public abstract class ClassLoader : Object
    {
    }
}

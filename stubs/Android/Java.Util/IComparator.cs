// Stands in for Java.Util.IComparator of Xamarin's Mono.Android (java.util.Comparator).
using Android.Runtime;

namespace Java.Util
{
    [Register("java/util/Comparator")]
    public interface IComparator : IJavaObject
    {
        int Compare(Java.Lang.Object o1, Java.Lang.Object o2);
    }
}

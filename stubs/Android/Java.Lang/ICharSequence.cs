// Stands in for Java.Lang.ICharSequence of Xamarin's Mono.Android (java.lang.CharSequence): text that a
// java.lang.String, a spanned text and the like give.
using Android.Runtime;

namespace Java.Lang
{
    [Register("java/lang/CharSequence", DoNotGenerateAcw = true)]
    public interface ICharSequence : IJavaObject
    {
    }
}

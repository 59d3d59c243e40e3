// Stands in for Java.Lang.String of Xamarin's Mono.Android: a java.lang.String as a Java.Lang.Object (for
// view tags and the like).
using Android.Runtime;

namespace Java.Lang
{
    [Register("java/lang/String", DoNotGenerateAcw = true)]
    public sealed class String : Object, ICharSequence
    {
        readonly string value;

        public String(string value)
        {
            this.value = value ?? string.Empty;
        }

        public override string ToString()
        {
            return value;
        }
    }
}

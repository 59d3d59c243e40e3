// Stands in for Java.Lang.Integer of Xamarin's Mono.Android: a java.lang.Integer as a Java.Lang.Object
// (an int kept as a view tag and the like).
using System.Globalization;
using Android.Runtime;

namespace Java.Lang
{
    [Register("java/lang/Integer", DoNotGenerateAcw = true)]
    public sealed class Integer : Object
    {
        readonly int value;

        public Integer(int value)
        {
            this.value = value;
        }

        public int IntValue()
        {
            return value;
        }

        public override bool Equals(object obj)
        {
            Integer other = obj as Integer;
            return other != null && other.value == value;
        }

        public override int GetHashCode()
        {
            return value;
        }

        public override string ToString()
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}

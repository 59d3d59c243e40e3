// Stands in for Android.Text.TextUtils of Xamarin's Mono.Android (android.text.TextUtils): here only its
// TruncateAt, where a text too long for its view is cut.
using Android.Runtime;

namespace Android.Text
{
    [Register("android/text/TextUtils", DoNotGenerateAcw = true)]
    public class TextUtils : Java.Lang.Object
    {
        TextUtils()
        {
        }

        [Register("android/text/TextUtils$TruncateAt", DoNotGenerateAcw = true)]
        public sealed class TruncateAt : Java.Lang.Object
        {
            public static readonly TruncateAt End = new TruncateAt("END");

            readonly string name;

            TruncateAt(string name)
            {
                this.name = name;
            }

            public override string ToString()
            {
                return name;
            }
        }
    }
}

// Stands in for Android.Net.Uri of Xamarin's Mono.Android (android.net.Uri): a URI as text, which an
// intent carries as its data.
using Android.OS;
using Android.Runtime;

namespace Android.Net
{
    [Register("android/net/Uri", DoNotGenerateAcw = true)]
    public sealed class Uri : Java.Lang.Object, IParcelable
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString)
        {
            if (uriString == null)
            {
                throw new System.ArgumentNullException(nameof(uriString));
            }
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return text;
        }
    }
}

// Stands in for Android.Text.Method.LinkMovementMethod and IMovementMethod of Xamarin's Mono.Android
// (android.text.method.LinkMovementMethod): makes the clickable spans of a text view answer a tap: a tap
// that lifts over a clickable span calls its OnClick (TextView.OnTouchEvent asks this method).
using Android.Runtime;

namespace Android.Text.Method
{
    [Register("android/text/method/MovementMethod")]
    public interface IMovementMethod : IJavaObject
    {
    }

    [Register("android/text/method/LinkMovementMethod", DoNotGenerateAcw = true)]
    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        static readonly LinkMovementMethod instance = new LinkMovementMethod();

        LinkMovementMethod()
        {
        }

        public static IMovementMethod Instance
        {
            get { return instance; }
        }
    }
}

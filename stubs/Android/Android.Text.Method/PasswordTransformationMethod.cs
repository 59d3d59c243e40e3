// Stands in for Android.Text.Method.PasswordTransformationMethod and ITransformationMethod of Xamarin's
// Mono.Android (android.text.method.PasswordTransformationMethod): shows a text view's text as dots;
// the view's text stays as typed.
using Android.Runtime;

namespace Android.Text.Method
{
    [Register("android/text/method/TransformationMethod")]
    public interface ITransformationMethod : IJavaObject
    {
    }

    [Register("android/text/method/PasswordTransformationMethod", DoNotGenerateAcw = true)]
    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        /// <summary>
        /// The dot Android shows for each character (U+2022).
        /// </summary>
        const char Dot = '\u2022';

        public PasswordTransformationMethod()
        {
        }

        /// <summary>
        /// The text as the view shows it: one dot a character.
        /// </summary>
        internal static string Transform(string source)
        {
            return new string(Dot, (source ?? string.Empty).Length);
        }
    }
}

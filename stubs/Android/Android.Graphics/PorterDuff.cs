// Stands in for Android.Graphics.PorterDuff of Xamarin's Mono.Android (android.graphics.PorterDuff): the
// ways a colour filter is blended with what it covers.
using Android.Runtime;

namespace Android.Graphics
{
    [Register("android/graphics/PorterDuff", DoNotGenerateAcw = true)]
    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            SrcAtop = 9,
            Multiply = 13
        }
    }
}

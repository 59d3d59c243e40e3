// Stands in for Android.Content.Res.ColorStateList of Xamarin's Mono.Android
// (android.content.res.ColorStateList): the colours of a view in its states; the stand-in knows the
// default one.
using Android.Graphics;
using Android.Runtime;

namespace Android.Content.Res
{
    [Register("android/content/res/ColorStateList", DoNotGenerateAcw = true)]
    public class ColorStateList : Java.Lang.Object
    {
        internal ColorStateList(Color defaultColor)
        {
            DefaultColor = defaultColor.ToArgb();
        }

        public int DefaultColor { get; }
    }
}

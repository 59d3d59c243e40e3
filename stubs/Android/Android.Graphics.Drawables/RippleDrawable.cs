// Stands in for Android.Graphics.Drawables.RippleDrawable of Xamarin's Mono.Android
// (android.graphics.drawable.RippleDrawable): the touch feedback drawable of Lollipop and later. The app
// only looks for it in a view's background; the stand-in's views never make one.
using Android.Runtime;

namespace Android.Graphics.Drawables
{
    [Register("android/graphics/drawable/RippleDrawable", DoNotGenerateAcw = true)]
    public class RippleDrawable : Drawable
    {
        RippleDrawable()
        {
        }
    }
}

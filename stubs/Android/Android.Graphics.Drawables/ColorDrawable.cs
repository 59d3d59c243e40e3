// Stands in for Android.Graphics.Drawables.ColorDrawable of Xamarin's Mono.Android
// (android.graphics.drawable.ColorDrawable): a drawable that fills its bounds with one colour.
using Android.Graphics;
using Android.Runtime;

namespace Android.Graphics.Drawables
{
    [Register("android/graphics/drawable/ColorDrawable", DoNotGenerateAcw = true)]
    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }
}

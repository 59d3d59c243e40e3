// Stands in for Android.Graphics.Drawables.GradientDrawable of Xamarin's Mono.Android
// (android.graphics.drawable.GradientDrawable): a shape filled with a colour, with rounded corners and a
// stroked border. It keeps them; nothing is drawn.
using Android.Runtime;

namespace Android.Graphics.Drawables
{
    [Register("android/graphics/drawable/GradientDrawable", DoNotGenerateAcw = true)]
    public class GradientDrawable : Drawable
    {
        int color;
        float cornerRadius;
        int strokeWidth;
        int strokeColor;

        public GradientDrawable()
        {
        }

        public void SetColor(int argb)
        {
            color = argb;
        }

        public void SetCornerRadius(float radius)
        {
            cornerRadius = radius;
        }

        public void SetStroke(int width, int color)
        {
            strokeWidth = width;
            strokeColor = color;
        }
    }
}

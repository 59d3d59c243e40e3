// Stands in for Android.Graphics.Path of Xamarin's Mono.Android (android.graphics.Path): a shape made of
// lines and curves, to be drawn on a canvas. As nothing is drawn, the stand-in keeps no outline.
using Android.Runtime;

namespace Android.Graphics
{
    [Register("android/graphics/Path", DoNotGenerateAcw = true)]
    public class Path : Java.Lang.Object
    {
        public Path()
        {
        }

        public void MoveTo(float x, float y)
        {
        }

        public void LineTo(float x, float y)
        {
        }

        public void RLineTo(float dx, float dy)
        {
        }

        public void RQuadTo(float dx1, float dy1, float dx2, float dy2)
        {
        }

        public void Close()
        {
        }
    }
}

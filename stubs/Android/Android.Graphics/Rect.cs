// Stands in for Android.Graphics.Rect and RectF of Xamarin's Mono.Android (android.graphics.Rect,
// android.graphics.RectF): a rectangle by its left, top, right and bottom edges, in integers or floats.
using Android.Runtime;

namespace Android.Graphics
{
    [Register("android/graphics/Rect", DoNotGenerateAcw = true)]
    public sealed class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public int Width()
        {
            return Right - Left;
        }

        public int Height()
        {
            return Bottom - Top;
        }

        public int CenterX()
        {
            return (Left + Right) >> 1;
        }

        public void Offset(int dx, int dy)
        {
            Left += dx;
            Top += dy;
            Right += dx;
            Bottom += dy;
        }

        public override string ToString()
        {
            return "Rect(" + Left + ", " + Top + " - " + Right + ", " + Bottom + ")";
        }
    }

    [Register("android/graphics/RectF", DoNotGenerateAcw = true)]
    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; set; }

        public float Top { get; set; }

        public float Right { get; set; }

        public float Bottom { get; set; }
    }
}

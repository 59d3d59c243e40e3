// Stands in for Android.Graphics.Point of Xamarin's Mono.Android (android.graphics.Point): two integer
// coordinates.
using Android.Runtime;

namespace Android.Graphics
{
    [Register("android/graphics/Point", DoNotGenerateAcw = true)]
    public class Point : Java.Lang.Object
    {
        public Point()
        {
        }

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }

        public int Y { get; set; }

        public override string ToString()
        {
            return "Point(" + X + ", " + Y + ")";
        }
    }
}

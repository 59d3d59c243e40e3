// Stands in for Android.Util.Size of Xamarin's Mono.Android (android.util.Size): a width and a height.
using Android.Runtime;

namespace Android.Util
{
    [Register("android/util/Size", DoNotGenerateAcw = true)]
    public sealed class Size : Java.Lang.Object
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        public override string ToString()
        {
            return Width + "x" + Height;
        }
    }
}

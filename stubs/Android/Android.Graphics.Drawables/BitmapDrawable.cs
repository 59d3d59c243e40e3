// Stands in for Android.Graphics.Drawables.BitmapDrawable of Xamarin's Mono.Android
// (android.graphics.drawable.BitmapDrawable): a drawable that shows a bitmap, as large as the bitmap.
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;

namespace Android.Graphics.Drawables
{
    [Register("android/graphics/drawable/BitmapDrawable", DoNotGenerateAcw = true)]
    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Resources res, Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }

        public override int IntrinsicWidth
        {
            get { return Bitmap != null ? Bitmap.Width : -1; }
        }

        public override int IntrinsicHeight
        {
            get { return Bitmap != null ? Bitmap.Height : -1; }
        }
    }
}

// Stands in for Android.Graphics.Shader and BitmapShader of Xamarin's Mono.Android
// (android.graphics.Shader, android.graphics.BitmapShader): what fills a shape, here a bitmap, with the
// matrix that places it.
using System;
using Android.Runtime;

namespace Android.Graphics
{
    [Register("android/graphics/Shader", DoNotGenerateAcw = true)]
    public class Shader : Java.Lang.Object
    {
        readonly Matrix localMatrix = new Matrix();

        public void SetLocalMatrix(Matrix localM)
        {
            if (localM == null)
            {
                localMatrix.Reset();
            }
            else
            {
                localMatrix.Set(localM);
            }
        }

        public enum TileMode
        {
            Clamp,
            Repeat,
            Mirror
        }
    }

    [Register("android/graphics/BitmapShader", DoNotGenerateAcw = true)]
    public class BitmapShader : Shader
    {
        /// <summary>
        /// Only kept in this stub and never read, unlike Android, where the bitmap and tile modes
        /// decide what a paint with this shader fills.
        /// </summary>
        readonly Bitmap bitmap;
        readonly TileMode tileX;
        readonly TileMode tileY;

        public BitmapShader(Bitmap bitmap, TileMode tileX, TileMode tileY)
        {
            if (bitmap == null)
            {
                throw new ArgumentNullException(nameof(bitmap));
            }
            this.bitmap = bitmap;
            this.tileX = tileX;
            this.tileY = tileY;
        }
    }
}

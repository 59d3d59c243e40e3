// Stands in for Android.Graphics.Canvas of Xamarin's Mono.Android (android.graphics.Canvas): the surface
// a view or a bitmap is drawn on. It keeps its size and its transform (with the Save/Restore stack);
// what is drawn on it is not kept, as nothing is shown.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Graphics
{
    [Register("android/graphics/Canvas", DoNotGenerateAcw = true)]
    public class Canvas : Java.Lang.Object
    {
        readonly Stack<Matrix> saved = new Stack<Matrix>();
        readonly Matrix matrix = new Matrix();
        readonly Bitmap bitmap;
        readonly int width;
        readonly int height;

        public Canvas()
        {
        }

        public Canvas(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                throw new ArgumentNullException(nameof(bitmap));
            }
            this.bitmap = bitmap;
        }

        /// <summary>
        /// A canvas of a view's size, as the view system hands to OnDraw.
        /// </summary>
        internal Canvas(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int Width
        {
            get { return bitmap != null ? bitmap.Width : width; }
        }

        public int Height
        {
            get { return bitmap != null ? bitmap.Height : height; }
        }

        /// <summary>
        /// The current transform.
        /// </summary>
        internal Matrix Matrix
        {
            get { return matrix; }
        }

        /// <summary>
        /// Saves the transform; gives the depth of the stack before it.
        /// </summary>
        public int Save()
        {
            Matrix copy = new Matrix();
            copy.Set(matrix);
            saved.Push(copy);
            return saved.Count;
        }

        public void Restore()
        {
            if (saved.Count == 0)
            {
                throw new InvalidOperationException("Underflow in restore - more restores than saves");
            }
            matrix.Set(saved.Pop());
        }

        public void Translate(float dx, float dy)
        {
            matrix.PreTranslate(dx, dy);
        }

        public void Scale(float sx, float sy)
        {
            matrix.PreScale(sx, sy);
        }

        public void Rotate(float degrees, float px, float py)
        {
            matrix.PreRotate(degrees, px, py);
        }

        public void DrawColor(Color color)
        {
        }

        public void DrawPath(Path path, Paint paint)
        {
        }

        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint)
        {
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
        }
    }
}

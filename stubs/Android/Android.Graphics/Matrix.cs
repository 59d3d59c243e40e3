// Stands in for Android.Graphics.Matrix of Xamarin's Mono.Android (android.graphics.Matrix): a 3x3
// transform of points, kept as its nine values (scale and skew, translation, perspective).
using System;
using Android.Runtime;

namespace Android.Graphics
{
    [Register("android/graphics/Matrix", DoNotGenerateAcw = true)]
    public class Matrix : Java.Lang.Object
    {
        // Row by row: MSCALE_X, MSKEW_X, MTRANS_X, MSKEW_Y, MSCALE_Y, MTRANS_Y, MPERSP_0, MPERSP_1, MPERSP_2.
        readonly float[] values = new float[9];

        public Matrix()
        {
            Reset();
        }

        internal void Reset()
        {
            Array.Clear(values, 0, values.Length);
            values[0] = 1f;
            values[4] = 1f;
            values[8] = 1f;
        }

        /// <summary>
        /// Copies the nine values into the first nine entries of values.
        /// </summary>
        public void GetValues(float[] values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }
            Array.Copy(this.values, values, 9);
        }

        /// <summary>
        /// Makes this a translation by (dx, dy).
        /// </summary>
        public void SetTranslate(float dx, float dy)
        {
            Reset();
            values[2] = dx;
            values[5] = dy;
        }

        /// <summary>
        /// This matrix followed by a scale about the origin.
        /// </summary>
        public bool PostScale(float sx, float sy)
        {
            PostConcat(new float[] { sx, 0f, 0f, 0f, sy, 0f, 0f, 0f, 1f });
            return true;
        }

        /// <summary>
        /// This matrix followed by a translation.
        /// </summary>
        public bool PostTranslate(float dx, float dy)
        {
            PostConcat(new float[] { 1f, 0f, dx, 0f, 1f, dy, 0f, 0f, 1f });
            return true;
        }

        /// <summary>
        /// This matrix preceded by a translation (what Canvas.Translate does to its matrix).
        /// </summary>
        internal void PreTranslate(float dx, float dy)
        {
            PreConcat(new float[] { 1f, 0f, dx, 0f, 1f, dy, 0f, 0f, 1f });
        }

        internal void PreScale(float sx, float sy)
        {
            PreConcat(new float[] { sx, 0f, 0f, 0f, sy, 0f, 0f, 0f, 1f });
        }

        /// <summary>
        /// This matrix preceded by a rotation of degrees clockwise about (px, py).
        /// </summary>
        internal void PreRotate(float degrees, float px, float py)
        {
            double radians = degrees * Math.PI / 180.0;
            float cos = (float) Math.Cos(radians);
            float sin = (float) Math.Sin(radians);
            PreConcat(new float[] { cos, -sin, px - cos * px + sin * py, sin, cos, py - sin * px - cos * py, 0f, 0f, 1f });
        }

        internal void Set(Matrix other)
        {
            Array.Copy(other.values, values, 9);
        }

        void PostConcat(float[] other)
        {
            Array.Copy(Multiply(other, values), values, 9);
        }

        void PreConcat(float[] other)
        {
            Array.Copy(Multiply(values, other), values, 9);
        }

        static float[] Multiply(float[] a, float[] b)
        {
            float[] result = new float[9];
            for (int row = 0; row < 3; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    result[row * 3 + column] = a[row * 3] * b[column] + a[row * 3 + 1] * b[3 + column] + a[row * 3 + 2] * b[6 + column];
                }
            }
            return result;
        }
    }
}

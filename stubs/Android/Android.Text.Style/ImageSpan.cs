// Stands in for Android.Text.Style.ImageSpan and Android.Text.Style.SpanAlign of Xamarin's Mono.Android
// (android.text.style.ImageSpan, DynamicDrawableSpan): a drawable that takes the place of its characters,
// sitting on the line's bottom or on its baseline. Drawing places the drawable as Android does; the
// stand-in's canvas draws nothing.
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Java.Lang;

namespace Android.Text.Style
{
    /// <summary>
    /// Where an image span sits, with Android's values (DynamicDrawableSpan.ALIGN_*).
    /// </summary>
    public enum SpanAlign
    {
        Bottom = 0,
        Baseline = 1,
    }

    [Register("android/text/style/ImageSpan", DoNotGenerateAcw = true)]
    public class ImageSpan : MetricAffectingSpan
    {
        public ImageSpan(Drawable drawable, SpanAlign verticalAlignment)
        {
            Drawable = drawable;
            VerticalAlignment = verticalAlignment;
        }

        protected ImageSpan(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        internal Drawable Drawable { get; }

        internal SpanAlign VerticalAlignment { get; }

        /// <summary>
        /// Draws the drawable at x, its bottom on the line's bottom or on the baseline y.
        /// </summary>
        public virtual void Draw(Canvas canvas, ICharSequence text, int start, int end, float x, int top, int y, int bottom, Paint paint)
        {
            canvas.Save();
            int transY = bottom - Drawable.Bounds.Bottom;
            if (VerticalAlignment == SpanAlign.Baseline)
            {
                transY -= (int) paint.Descent();
            }
            canvas.Translate(x, transY);
            canvas.Restore();
        }

        /// <summary>
        /// The image replaces the characters, so the paint is left as it is.
        /// </summary>
        public override void UpdateDrawState(TextPaint ds)
        {
        }

        public override void UpdateMeasureState(TextPaint textPaint)
        {
        }
    }
}

// Stands in for Android.Text.TextPaint of Xamarin's Mono.Android (android.text.TextPaint): the paint of a
// text view, with what spans change besides the paint's own settings (background colour, baseline
// shift) and the screen density that sizes in dips use.
using Android.Graphics;
using Android.Runtime;

namespace Android.Text
{
    [Register("android/text/TextPaint", DoNotGenerateAcw = true)]
    public class TextPaint : Paint
    {
        public TextPaint()
        {
            Density = 1f;
        }

        public TextPaint(PaintFlags flags)
            : base(flags)
        {
            Density = 1f;
        }

        /// <summary>
        /// Pixels per dip of the screen the text is shown on.
        /// </summary>
        internal float Density { get; set; }

        /// <summary>
        /// The colour behind the text that a background span sets, or 0 for none.
        /// </summary>
        internal int BgColor { get; set; }

        /// <summary>
        /// How far the baseline moves, in pixels (up is negative), for super- and subscripts.
        /// </summary>
        internal int BaselineShift { get; set; }
    }
}

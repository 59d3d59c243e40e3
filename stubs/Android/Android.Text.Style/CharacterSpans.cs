// Stands in for the character spans of Xamarin's Mono.Android (android.text.style.AbsoluteSizeSpan,
// BackgroundColorSpan, ForegroundColorSpan, StyleSpan, SubscriptSpan, SuperscriptSpan, UnderlineSpan):
// each changes the text paint as Android's does.
using Android.Graphics;
using Android.Runtime;

namespace Android.Text.Style
{
    [Register("android/text/style/AbsoluteSizeSpan", DoNotGenerateAcw = true)]
    public class AbsoluteSizeSpan : MetricAffectingSpan
    {
        readonly int size;
        readonly bool dip;

        /// <summary>
        /// A text size in pixels, or in dips when dip is true.
        /// </summary>
        public AbsoluteSizeSpan(int size, bool dip)
        {
            this.size = size;
            this.dip = dip;
        }

        public override void UpdateMeasureState(TextPaint ds)
        {
            ds.TextSize = dip ? size * ds.Density : size;
        }
    }

    [Register("android/text/style/BackgroundColorSpan", DoNotGenerateAcw = true)]
    public class BackgroundColorSpan : CharacterStyle
    {
        readonly Color color;

        public BackgroundColorSpan(Color color)
        {
            this.color = color;
        }

        public override void UpdateDrawState(TextPaint ds)
        {
            ds.BgColor = color.ToArgb();
        }
    }

    [Register("android/text/style/ForegroundColorSpan", DoNotGenerateAcw = true)]
    public class ForegroundColorSpan : CharacterStyle
    {
        readonly Color color;

        public ForegroundColorSpan(Color color)
        {
            this.color = color;
        }

        public override void UpdateDrawState(TextPaint ds)
        {
            ds.Color = color;
        }
    }

    [Register("android/text/style/StyleSpan", DoNotGenerateAcw = true)]
    public class StyleSpan : MetricAffectingSpan
    {
        readonly TypefaceStyle style;

        public StyleSpan(TypefaceStyle style)
        {
            this.style = style;
        }

        public override void UpdateMeasureState(TextPaint paint)
        {
            // Android's StyleSpan adds this style to the paint's current typeface, so bold inside
            // italic gives bold italic, and fakes any bold or skew the font lacks; this stub
            // replaces the typeface with the default family in this style alone.
            paint.SetTypeface(Typeface.Create(null, style));
        }
    }

    [Register("android/text/style/SubscriptSpan", DoNotGenerateAcw = true)]
    public class SubscriptSpan : MetricAffectingSpan
    {
        public SubscriptSpan()
        {
        }

        public override void UpdateMeasureState(TextPaint textPaint)
        {
            textPaint.BaselineShift -= (int) (textPaint.Ascent() / 2);
        }
    }

    [Register("android/text/style/SuperscriptSpan", DoNotGenerateAcw = true)]
    public class SuperscriptSpan : MetricAffectingSpan
    {
        public SuperscriptSpan()
        {
        }

        public override void UpdateMeasureState(TextPaint textPaint)
        {
            textPaint.BaselineShift += (int) (textPaint.Ascent() / 2);
        }
    }

    [Register("android/text/style/UnderlineSpan", DoNotGenerateAcw = true)]
    public class UnderlineSpan : CharacterStyle
    {
        public UnderlineSpan()
        {
        }

        public override void UpdateDrawState(TextPaint ds)
        {
            ds.Flags |= PaintFlags.UnderlineText;
        }
    }
}

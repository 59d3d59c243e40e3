// Stands in for the span bases of Xamarin's Mono.Android (android.text.style.CharacterStyle,
// MetricAffectingSpan): a span changes how its characters are drawn, and a metric-affecting one also how
// they are measured, by changing the text paint.
using System;
using Android.Runtime;

namespace Android.Text.Style
{
    [Register("android/text/style/CharacterStyle", DoNotGenerateAcw = true)]
    public abstract class CharacterStyle : Java.Lang.Object
    {
        protected CharacterStyle()
        {
        }

        protected CharacterStyle(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public abstract void UpdateDrawState(TextPaint tp);
    }

    [Register("android/text/style/MetricAffectingSpan", DoNotGenerateAcw = true)]
    public abstract class MetricAffectingSpan : CharacterStyle
    {
        protected MetricAffectingSpan()
        {
        }

        protected MetricAffectingSpan(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Draws as it measures: the paint gets the same change.
        /// </summary>
        public override void UpdateDrawState(TextPaint tp)
        {
            UpdateMeasureState(tp);
        }

        public abstract void UpdateMeasureState(TextPaint textPaint);
    }
}

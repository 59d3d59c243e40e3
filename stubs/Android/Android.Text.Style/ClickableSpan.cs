// Stands in for Android.Text.Style.ClickableSpan of Xamarin's Mono.Android
// (android.text.style.ClickableSpan): text that a tap acts on (through LinkMovementMethod), drawn
// underlined as a link.
using System;
using Android.Graphics;
using Android.Runtime;
using Android.Views;

namespace Android.Text.Style
{
    [Register("android/text/style/ClickableSpan", DoNotGenerateAcw = true)]
    public abstract class ClickableSpan : CharacterStyle
    {
        protected ClickableSpan()
        {
        }

        protected ClickableSpan(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public abstract void OnClick(View widget);

        public override void UpdateDrawState(TextPaint ds)
        {
            ds.Flags |= PaintFlags.UnderlineText;
        }
    }
}

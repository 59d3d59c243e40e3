// Stands in for more of Android.Widget.TextView of Xamarin's Mono.Android (android.widget.TextView): its
// text paint (size in pixels, typeface, flags), gravity and input settings, spanned text (SetText with a
// buffer type), selection, the layout of its lines, and the movement and transformation methods. A tap
// that lifts over a clickable span of a text view with LinkMovementMethod calls the span's OnClick, as on
// Android. Nothing is drawn.
using System;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Java.Lang;

namespace Android.Widget
{
    public partial class TextView
    {
        readonly TextPaint paint = new TextPaint(PaintFlags.AntiAlias);
        ICharSequence formatted;
        Typeface typeface;

        /// <summary>
        /// The text size in pixels; set, the value is in sp (scaled pixels), as on Android.
        /// </summary>
        public float TextSize
        {
            get { return paint.TextSize; }
            set { SetTextSize(ComplexUnitType.Sp, value); }
        }

        public TextPaint Paint
        {
            get { return paint; }
        }

        public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Left;

        public InputTypes InputType { get; set; }

        public Typeface Typeface
        {
            get { return typeface; }
            set
            {
                typeface = value;
                paint.SetTypeface(value);
            }
        }

        public IMovementMethod MovementMethod { get; set; }

        public ITransformationMethod TransformationMethod { get; set; }

        public TextUtils.TruncateAt Ellipsize { get; set; }

        /// <summary>
        /// The text with its spans as last given to SetText, or the plain text as a spannable one.
        /// </summary>
        public ICharSequence TextFormatted
        {
            get { return formatted ?? new SpannableStringBuilder(Text); }
        }

        /// <summary>
        /// The colours of the text: the one set with SetTextColor, black by default.
        /// </summary>
        public ColorStateList TextColors
        {
            get { return new ColorStateList(TextColor ?? Color.Black); }
        }

        public int SelectionStart { get; private set; } = -1;

        public int SelectionEnd { get; private set; } = -1;

        /// <summary>
        /// The lines of the text, within the view's width less its padding.
        /// </summary>
        public Layout Layout
        {
            get { return new Layout(Text, paint, Width - PaddingLeft - PaddingRight); }
        }

        /// <summary>
        /// The colour set with SetHintTextColor, if any.
        /// </summary>
        internal Color? HintTextColor { get; private set; }

        internal bool TextIsSelectable { get; private set; }

        internal bool SingleLine { get; private set; }

        internal bool IncludeFontPadding { get; private set; } = true;

        /// <summary>
        /// The text as the view shows it: dots for a password.
        /// </summary>
        internal string DisplayedText
        {
            get { return TransformationMethod is PasswordTransformationMethod ? PasswordTransformationMethod.Transform(Text) : Text; }
        }

        public void SetTextSize(ComplexUnitType unit, float size)
        {
            DisplayMetrics metrics = new DisplayMetrics();
            Display.Default.GetMetrics(metrics);
            paint.Density = metrics.Density;
            paint.TextSize = TypedValue.ApplyDimension(unit, size, metrics);
        }

        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
            Typeface = Typeface.Create(tf, style);
        }

        /// <summary>
        /// Sets the text with its spans; the plain text changes (and TextChanged is raised) as with
        /// Text.
        /// </summary>
        public void SetText(ICharSequence text, BufferType type)
        {
            Text = text != null ? text.ToString() : string.Empty;
            formatted = text;
        }

        public void SetText(string text, BufferType type)
        {
            Text = text;
        }

        public void SetTextIsSelectable(bool selectable)
        {
            TextIsSelectable = selectable;
        }

        public void SetSingleLine(bool singleLine)
        {
            SingleLine = singleLine;
        }

        public void SetIncludeFontPadding(bool includepad)
        {
            IncludeFontPadding = includepad;
        }

        public void SetHintTextColor(Color color)
        {
            HintTextColor = color;
        }

        internal void SetSelectionRange(int start, int stop)
        {
            if (start < 0 || stop < 0 || start > Text.Length || stop > Text.Length)
            {
                throw new IndexOutOfRangeException("setSelection " + start + ", " + stop + " is out of bounds of length " + Text.Length);
            }
            SelectionStart = start;
            SelectionEnd = stop;
        }

        /// <summary>
        /// With LinkMovementMethod, a tap that lifts over a clickable span clicks it; other touches
        /// go to the view, as on Android.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            SpannableStringBuilder spanned = formatted as SpannableStringBuilder;
            if (MovementMethod is LinkMovementMethod && spanned != null && e.Action == MotionEventActions.Up)
            {
                Layout layout = Layout;
                int line = layout.GetLineForVertical((int) e.GetY() - PaddingTop);
                int offset = layout.GetOffsetForHorizontal(line, e.GetX() - PaddingLeft);
                foreach (ClickableSpan span in spanned.GetSpans<ClickableSpan>(offset, offset))
                {
                    span.OnClick(this);
                    return true;
                }
            }
            return base.OnTouchEvent(e);
        }

        /// <summary>
        /// How a text's characters are kept (Android's TextView.BufferType).
        /// </summary>
        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
        }
    }
}

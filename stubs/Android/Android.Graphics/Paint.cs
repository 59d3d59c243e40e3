// Stands in for Android.Graphics.Paint of Xamarin's Mono.Android (android.graphics.Paint): how text and
// shapes are drawn (colour, style, stroke, text size and alignment, typeface, shader, flags). It keeps
// those settings and measures text by a fixed model of the font: a character is half the text size wide
// (0.6 in a monospace face), with the line metrics of Android's default font.
using System;
using Android.Runtime;

namespace Android.Graphics
{
    [Register("android/graphics/Paint", DoNotGenerateAcw = true)]
    public class Paint : Java.Lang.Object
    {
        // The line metrics of Android's default font (Roboto), in text sizes.
        const float TopRatio = -1.056f;
        const float AscentRatio = -0.928f;
        const float DescentRatio = 0.244f;
        const float BottomRatio = 0.271f;
        const float CapHeightRatio = 0.711f;

        Style style = Style.Fill;
        Shader shader;
        Typeface typeface;
        float textSize = 12f;

        public Paint()
            : this((PaintFlags) 0)
        {
        }

        public Paint(PaintFlags flags)
        {
            Flags = flags;
            Color = Color.Black;
            TextAlign = Align.Left;
        }

        public PaintFlags Flags { get; set; }

        public bool AntiAlias
        {
            get { return (Flags & PaintFlags.AntiAlias) != 0; }
            set { Flags = value ? Flags | PaintFlags.AntiAlias : Flags & ~PaintFlags.AntiAlias; }
        }

        public Color Color { get; set; }

        public float StrokeWidth { get; set; }

        public virtual float TextSize
        {
            get { return textSize; }
            set { textSize = value; }
        }

        public Align TextAlign { get; set; }

        public void SetStyle(Style style)
        {
            this.style = style;
        }

        /// <summary>
        /// Sets (or with null clears) the shader that fills shapes; gives it back.
        /// </summary>
        public Shader SetShader(Shader shader)
        {
            this.shader = shader;
            return shader;
        }

        public Typeface SetTypeface(Typeface typeface)
        {
            this.typeface = typeface;
            return typeface;
        }

        /// <summary>
        /// The width the text takes at this paint's text size.
        /// </summary>
        public float MeasureText(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }
            float advance = typeface != null && typeface.IsMonospace ? 0.6f : 0.5f;
            return text.Length * advance * TextSize;
        }

        /// <summary>
        /// The box of text[start..end) drawn at (0, 0): from the cap height above the baseline, down to
        /// the descent when a letter goes below it.
        /// </summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            if (text == null || bounds == null)
            {
                throw new ArgumentNullException(text == null ? nameof(text) : nameof(bounds));
            }
            if ((start | end | (end - start) | (text.Length - end)) < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(start));
            }
            string part = text.Substring(start, end - start);
            if (part.Length == 0)
            {
                bounds.Left = bounds.Top = bounds.Right = bounds.Bottom = 0;
                return;
            }
            bounds.Left = 0;
            bounds.Top = -(int) Math.Ceiling(CapHeightRatio * TextSize);
            bounds.Right = (int) Math.Ceiling(MeasureText(part));
            bounds.Bottom = part.IndexOfAny("gjpqy,;()[]{}|".ToCharArray()) >= 0 ? (int) Math.Ceiling(DescentRatio * TextSize) : 0;
        }

        /// <summary>
        /// How far text reaches above the baseline (a negative number).
        /// </summary>
        public float Ascent()
        {
            return AscentRatio * TextSize;
        }

        public float Descent()
        {
            return DescentRatio * TextSize;
        }

        public FontMetrics GetFontMetrics()
        {
            FontMetrics metrics = new FontMetrics();
            metrics.Top = TopRatio * TextSize;
            metrics.Ascent = AscentRatio * TextSize;
            metrics.Descent = DescentRatio * TextSize;
            metrics.Bottom = BottomRatio * TextSize;
            return metrics;
        }

        public enum Align
        {
            Left,
            Center,
            Right
        }

        public enum Style
        {
            Fill,
            Stroke,
            FillAndStroke
        }

        [Register("android/graphics/Paint$FontMetrics", DoNotGenerateAcw = true)]
        public class FontMetrics : Java.Lang.Object
        {
            public float Top { get; set; }

            public float Ascent { get; set; }

            public float Descent { get; set; }

            public float Bottom { get; set; }
        }
    }

    /// <summary>
    /// The flags of a paint, with Android's values (Paint.*_FLAG).
    /// </summary>
    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
        UnderlineText = 8,
        LinearText = 64
    }
}

// Stands in for Android.Text.Layout of Xamarin's Mono.Android (android.text.Layout): the lines of a text
// view's text. The stand-in breaks lines at line feeds and, when the view has a width, before a word that
// would pass it; a line is as high as the paint's font and characters are as wide as the paint measures
// them.
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Runtime;

namespace Android.Text
{
    [Register("android/text/Layout", DoNotGenerateAcw = true)]
    public class Layout : Java.Lang.Object
    {
        readonly string text;
        readonly TextPaint paint;
        readonly int width;
        readonly List<int> lineStarts = new List<int>();
        readonly int lineHeight;

        /// <summary>
        /// Lays the text out within the width (none when 0 or less) with the paint's font.
        /// </summary>
        internal Layout(string text, TextPaint paint, int width)
        {
            this.text = text ?? string.Empty;
            this.paint = paint;
            this.width = width;
            Paint.FontMetrics metrics = paint.GetFontMetrics();
            lineHeight = (int) Math.Ceiling(metrics.Descent - metrics.Ascent);
            BreakLines();
        }

        void BreakLines()
        {
            int start = 0;
            lineStarts.Add(0);
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\n')
                {
                    start = i + 1;
                    lineStarts.Add(start);
                    continue;
                }
                if (width > 0 && text[i] == ' ' && i > start)
                {
                    int next = text.IndexOfAny(new[] { ' ', '\n' }, i + 1);
                    if (next < 0)
                    {
                        next = text.Length;
                    }
                    if (paint.MeasureText(text.Substring(start, next - start)) > width)
                    {
                        start = i + 1;
                        lineStarts.Add(start);
                    }
                }
            }
        }

        int LineEnd(int line)
        {
            return line + 1 < lineStarts.Count ? lineStarts[line + 1] : text.Length;
        }

        public int GetLineForOffset(int offset)
        {
            int line = 0;
            while (line + 1 < lineStarts.Count && lineStarts[line + 1] <= offset)
            {
                line++;
            }
            return line;
        }

        public int GetLineTop(int line)
        {
            return line * lineHeight;
        }

        public int GetLineBottom(int line)
        {
            return (line + 1) * lineHeight;
        }

        /// <summary>
        /// The line's box across the layout's width; gives the line's baseline.
        /// </summary>
        public int GetLineBounds(int line, Rect bounds)
        {
            if (bounds != null)
            {
                bounds.Left = 0;
                bounds.Top = GetLineTop(line);
                bounds.Right = width > 0 ? width : (int) Math.Ceiling(paint.MeasureText(text.Substring(lineStarts[line], LineEnd(line) - lineStarts[line])));
                bounds.Bottom = GetLineBottom(line);
            }
            return GetLineBottom(line) - (int) Math.Ceiling(paint.Descent());
        }

        /// <summary>
        /// How far from the left the character at the offset starts.
        /// </summary>
        public float GetPrimaryHorizontal(int offset)
        {
            offset = Math.Max(0, Math.Min(offset, text.Length));
            int start = lineStarts[GetLineForOffset(offset)];
            return paint.MeasureText(text.Substring(start, offset - start));
        }

        internal int GetLineForVertical(int vertical)
        {
            return Math.Max(0, Math.Min(lineStarts.Count - 1, vertical / Math.Max(1, lineHeight)));
        }

        /// <summary>
        /// The offset of the character of the line under the horizontal position.
        /// </summary>
        internal int GetOffsetForHorizontal(int line, float horizontal)
        {
            int start = lineStarts[line];
            int end = LineEnd(line);
            for (int offset = start; offset < end; offset++)
            {
                if (paint.MeasureText(text.Substring(start, offset + 1 - start)) > horizontal)
                {
                    return offset;
                }
            }
            return end;
        }
    }
}

// Stands in for Android.Text.SpannableStringBuilder, Android.Text.ISpanned and Android.Text.SpanTypes of
// Xamarin's Mono.Android (android.text.SpannableStringBuilder, Spanned): text that carries spans (styles,
// links, images) over ranges of it. The builder keeps its text and its spans in order; ToString gives the
// text.
using System;
using System.Collections.Generic;
using System.Text;
using Android.Runtime;
using Java.Lang;

namespace Android.Text
{
    [Register("android/text/Spanned")]
    public interface ISpanned : ICharSequence
    {
    }

    /// <summary>
    /// How a span grows when text is inserted at its ends, with Android's values (Spanned.SPAN_*).
    /// </summary>
    [Flags]
    public enum SpanTypes
    {
        ExclusiveExclusive = 33,
    }

    [Register("android/text/SpannableStringBuilder", DoNotGenerateAcw = true)]
    public class SpannableStringBuilder : Java.Lang.Object, ISpanned
    {
        readonly StringBuilder text = new StringBuilder();
        readonly List<Span> spans = new List<Span>();

        public SpannableStringBuilder()
        {
        }

        public SpannableStringBuilder(string text)
        {
            this.text.Append(text);
        }

        public SpannableStringBuilder Append(string text)
        {
            this.text.Append(text);
            return this;
        }

        /// <summary>
        /// Empties the text; spans with nothing left to cover go with it, as on Android.
        /// </summary>
        public void Clear()
        {
            text.Clear();
            spans.Clear();
        }

        public void ClearSpans()
        {
            spans.Clear();
        }

        /// <summary>
        /// Puts the span over text[start..end); a span object set again moves to the new range.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            if (start > end)
            {
                throw new IndexOutOfRangeException("setSpan (" + start + " ... " + end + ") has end before start");
            }
            if (start < 0 || end > text.Length)
            {
                throw new IndexOutOfRangeException("setSpan (" + start + " ... " + end + ") ends beyond length " + text.Length);
            }
            spans.RemoveAll(span => span.What == what);
            spans.Add(new Span(what, start, end, flags));
        }

        /// <summary>
        /// The spans of type T that cover any of text[start..end), in the order they were set.
        /// </summary>
        internal IList<T> GetSpans<T>(int start, int end) where T : class
        {
            List<T> found = new List<T>();
            foreach (Span span in spans)
            {
                T what = span.What as T;
                if (what != null && span.Start <= end && span.End >= start)
                {
                    found.Add(what);
                }
            }
            return found;
        }

        /// <summary>
        /// Where a span starts in the text, or -1 when it is not set (for the host, which taps links
        /// by the words they cover).
        /// </summary>
        internal int GetSpanStart(Java.Lang.Object what)
        {
            Span span = spans.Find(candidate => candidate.What == what);
            return span != null ? span.Start : -1;
        }

        /// <summary>
        /// Where a span ends in the text (exclusive), or -1 when it is not set.
        /// </summary>
        internal int GetSpanEnd(Java.Lang.Object what)
        {
            Span span = spans.Find(candidate => candidate.What == what);
            return span != null ? span.End : -1;
        }

        public override string ToString()
        {
            return text.ToString();
        }

        sealed class Span
        {
            public Span(Java.Lang.Object what, int start, int end, SpanTypes flags)
            {
                What = what;
                Start = start;
                End = end;
                Flags = flags;
            }

            public Java.Lang.Object What { get; }

            public int Start { get; }

            public int End { get; }

            public SpanTypes Flags { get; }
        }
    }
}

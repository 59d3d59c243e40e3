/*
 * A TextView that keeps its own SpannableStringBuilder and a list of the CharacterStyle spans
 * added through SetSpan. Callers set text, add spans with SetSpan, then call CommitSpans to push
 * the styled builder into the view, and the spans show only after that commit. ClearSpans strips
 * the builder, commits again and disposes the tracked spans. Dispose releases the builder, the
 * spans and the formatted text.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Widget;

namespace Cyvator.qdex.Play.Droid.Views
{
    public class QSpannableTextView : TextView
    {
        protected SpannableStringBuilder spannableString;
        private List<CharacterStyle> spanList = null;

        public string SpannableText
        {
            get => base.Text;
            // The builder is refilled, but base.Text gets the plain string, so the view shows no
            // styling until spans are set and CommitSpans runs.
            set
            {
                spannableString.Clear();
                spannableString.Append(value);
                base.Text = value;
            }
        }

        /// <summary>
        /// The constructor does not display str; it only seeds the builder, so the view stays empty
        /// until CommitSpans or SpannableText is called.
        /// </summary>
        public QSpannableTextView(string str) : base(QAndroidContext.CurrentContext)
        {
            spannableString = new SpannableStringBuilder(str);
        }

        private void ClearSpanList()
        {
            if (spanList != null)
            {
                foreach (var span in spanList)
                {
                    span.Dispose();
                }
                spanList.Clear();
            }
        }

        public void ClearSpans()
        {
            spannableString?.ClearSpans();
            // The span-free builder is committed before the tracked spans are disposed, so the
            // view shows unstyled text first.
            CommitSpans();
            ClearSpanList();
        }

        public void SetSpan(CharacterStyle span, int start, int end, SpanTypes flags)
        {
            spannableString.SetSpan(span, start, end, flags);
            // The list is created on first use and is read only when the spans are disposed.
            spanList = spanList ?? new List<CharacterStyle>();
            spanList.Add(span);
        }

        public void CommitSpans()
        {
            SetText(spannableString, BufferType.Spannable);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.ClearSpanList();
                if (spannableString != null)
                {
                    spannableString.ClearSpans();
                    spannableString.Dispose();
                    spannableString = null;
                }

                TextFormatted?.Dispose();
            }
            base.Dispose(disposing);
         
        }
    }
}

/*
 * Holds a text model's content in two linked forms, a tagged markup string and a parsed
 * QFormattedText, and joins it with optional pre-text and post-text into FullText. Setting markup
 * parses it through QDocumentTextParser. Setting a QFormattedText directly clears the markup, and
 * the FormattedText getter later rebuilds it from the spans. Every content change calls
 * SetFullText, which rebuilds the joined text and raises OnFullTextChanged through DoPropertyEvent
 * when a handler is attached. Reads and writes go through the base class read and write locks.
 */
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Parser;
using Cyvator.qdex.Core.Style;
using System;
using System.Collections.Generic;
using System.Text;

namespace Cyvator.qdex.Core.Models
{
    public class QModelText : QModel, IQModelText, IQDeepClone<QModelText, IQModel>
    {
        /// <summary>
        /// documentUri and uri go only to the QDocumentTextParser built in Initialize; the other
        /// two constructors pass null for both.
        /// </summary>
        public QModelText(IQModel parent, string documentUri = null, string uri = null) : base(parent)
        {
            Initialize(documentUri, uri);
        }

        public QModelText()
        {
            Initialize(null, null);
        }

        public QModelText(IQStyleSet styles) : base(styles)
        {
            Initialize(null, null);
        }

        /// <summary>
        /// Starts the markup as an empty string and all four formatted texts as
        /// QFormattedText.Empty, so no getter returns null before the first assignment.
        /// </summary>
        private void Initialize(string documentUri, string uri)
        {
            taggedText = String.Empty;
            formattedText = QFormattedText.Empty;
            preText = QFormattedText.Empty;
            postText = QFormattedText.Empty;
            fullText = QFormattedText.Empty;
            parser = new QDocumentTextParser(documentUri, uri);
            // The action reads FullText when it runs rather than capturing a value now, so
            // handlers see whatever full text is current at dispatch.
            FullTextChangedAction = () =>
            {
                OnFullTextChanged?.Invoke(FullText);
            };
        }

        /// <summary>
        /// A named color is written as its enum member name with the first letter lowercased, so a
        /// name like "LightBlue" becomes "lightBlue"; any other value falls back to space-separated
        /// channel numbers.
        /// </summary>
        private string GetColorAttribute(QColor color)
        {
            string colorAttribute = Enum.GetName(typeof(QColor), color);
            // Enum.GetName returns null for a value with no named member, which is how custom
            // colors reach the numeric branch.
            if (colorAttribute == null)
            {
                colorAttribute = color.Red().ToString() + " " + color.Green().ToString() + " " + color.Blue().ToString();
                // Alpha is appended only when it is nonzero: red 10, green 20, blue 30 with alpha
                // 0 gives "10 20 30", and with alpha 128 gives "10 20 30 128".
                if (color.Alpha() != 0)
                    colorAttribute += " " + color.Alpha().ToString();
            }
            else
            {
                colorAttribute = Char.ToLower(colorAttribute[0]) + colorAttribute.Substring(1);
            }
            return colorAttribute;
        }

        /// <summary>
        /// Walks back from span i-1 and, for each span, closes the bits of closed that the span
        /// carries, so a link's closing tag matches the URL kind of the span that opened it. In
        /// both calls from GenerateTaggedText, closed equals the styles of span i-1, so every tag
        /// closes on the first step and later steps find nothing.
        /// </summary>
        private void GenerateCloseTags(StringBuilder text, QFormattingStyle closed, int i)
        {
            for (int j = i - 1; j >= 0; j--)
            {
                IQFormattedSpan span = formattedText.Spans[j];
                QFormattingStyle spanClosed = closed & span.Formatting.Styles;
                if (spanClosed != QFormattingStyle.None)
                {
                    // The closing order is the reverse of the opening order in GenerateTaggedText,
                    // which keeps the markup nested; Image has no closing tag because it is
                    // written as a self-closing tag.
                    if ((spanClosed & QFormattingStyle.Underline) != 0)
                        text.Append("</u>");
                    if ((spanClosed & QFormattingStyle.Superscript) != 0)
                        text.Append("</sup>");
                    if ((spanClosed & QFormattingStyle.Subscript) != 0)
                        text.Append("</sub>");
                    if ((spanClosed & QFormattingStyle.Link) != 0)
                    {
                        string link = span.Formatting.Url;
                        // The same URL prefix tests as on the opening side pick callout, crossRef
                        // or link, so each pair matches.
                        if (link.StartsWith("callout:"))
                            text.Append("</callout>");
                        else if (link.StartsWith("#"))
                            text.Append("</crossRef>");
                        else
                            text.Append("</link>");
                    }
                    if ((spanClosed & QFormattingStyle.Italic) != 0)
                        text.Append("</i>");
                    if ((spanClosed & QFormattingStyle.Foreground) != 0)
                        text.Append("</foreground>");
                    if ((spanClosed & QFormattingStyle.FontSize) != 0)
                        text.Append("</size>");
                    if ((spanClosed & QFormattingStyle.Font) != 0)
                        text.Append("</font>");
                    if ((spanClosed & QFormattingStyle.Bold) != 0)
                        text.Append("</b>");
                    if ((spanClosed & QFormattingStyle.Background) != 0)
                        text.Append("</background>");
                    // Clearing the handled bits keeps an earlier span with the same style from
                    // emitting a second closing tag.
                    closed &= ~spanClosed;
                }
            }
        }

        /// <summary>
        /// Rebuilds tagged markup from the spans. Any change between spans closes every open tag
        /// and reopens the current ones, so tags nest properly and runs that share a style stay
        /// inside one set of tags.
        /// </summary>
        private string GenerateTaggedText()
        {
            StringBuilder text = new StringBuilder(formattedText.Text.Length);
            // state holds the style bits of the tags that are currently open, and k is the read
            // position in the plain text.
            QFormattingStyle state = QFormattingStyle.None;
            int k = 0;
            for (int i = 0; i < formattedText.Spans.Count; i++)
            {
                IQFormattedSpan current = formattedText.Spans[i];
                int length = current.Length;
                // transform holds the bits that differ between what is open and what this span
                // needs.
                QFormattingStyle transform = state ^ current.Formatting.Styles;
                // Any difference, or an open link or image, closes everything that is open, so
                // each link or image span gets its own tag even beside an identical style. Trace:
                // spans "ab" Bold, "cd" Bold+Italic and "e" with no style give
                // <b>ab</b><b><i>cd</i></b>e.
                QFormattingStyle closed = (transform | (state & (QFormattingStyle.Link | QFormattingStyle.Image))) != QFormattingStyle.None ? state : QFormattingStyle.None;
                if (closed != QFormattingStyle.None)
                {
                    GenerateCloseTags(text, closed, i);
                    // Nothing is open after closing, so every style of the current span has to be
                    // reopened.
                    state = QFormattingStyle.None;
                    transform = current.Formatting.Styles;
                }

                QFormattingStyle opened = current.Formatting.Styles;
                // When nothing was closed, transform is empty and the previous span had no link or
                // image, so this test fails and adjacent runs with the same style stay inside one
                // set of tags.
                if (((transform | QFormattingStyle.Link | QFormattingStyle.Image) & opened) != QFormattingStyle.None)
                {
                    // Open next tags
                    if ((transform & QFormattingStyle.Background) != 0 && (state & QFormattingStyle.Background) == 0)
                        text.Append("<background color=\"" + GetColorAttribute(current.Formatting.BackgroundColor) + "\">");
                    if ((transform & QFormattingStyle.Bold) != 0 && (state & QFormattingStyle.Bold) == 0)
                        text.Append("<b>");
                    if ((transform & QFormattingStyle.Font) != 0 && (state & QFormattingStyle.Font) == 0)
                        text.Append("<font name=\"" + current.Formatting.Font + "\">");
                    // A nonnegative FontSize is written as a scale, and a negative one as points
                    // with the sign dropped, so -12 gives points="12".
                    if ((transform & QFormattingStyle.FontSize) != 0 && (state & QFormattingStyle.FontSize) == 0)
                        if (current.Formatting.FontSize >= 0)
                            text.Append("<size scale=\"" + current.Formatting.FontSize.ToString() + "\">");
                        else
                            text.Append("<size points=\"" + (-current.Formatting.FontSize).ToString() + "\">");
                    if ((transform & QFormattingStyle.Foreground) != 0 && (state & QFormattingStyle.Foreground) == 0)
                        text.Append("<foreground color=\"" + GetColorAttribute(current.Formatting.ForegroundColor) + "\">");
                    // The self-closing image tag stands for one character of the plain text, so
                    // that character is skipped by advancing k and shortening length; an image
                    // span of length one emits no text.
                    if ((opened & QFormattingStyle.Image) != 0)
                    {
                        // Quotes inside the alternate text are escaped with a backslash, and a
                        // null alternate text becomes an empty attribute.
                        text.Append("<image src=\"" + current.Formatting.Url.ToString() +
                            "\" alt=\"" + (current.Formatting.AlternateText == null ? String.Empty :
                            current.Formatting.AlternateText.Replace("\"", "\\\"")) + "\" scale=\"" + current.Formatting.Scale.ToString() +
                            "\" baseline=\"" + current.Formatting.Baseline + "\"/>");
                        k++;
                        length--;
                    }
                    if ((transform & QFormattingStyle.Italic) != 0 && (state & QFormattingStyle.Italic) == 0)
                        text.Append("<i>");
                    // Link tags follow the URL prefix: callout: gives a callout tag, a leading #
                    // gives a crossRef without the #, and anything else gives a plain link.
                    if ((opened & QFormattingStyle.Link) != 0)
                    {
                        string link = current.Formatting.Url;
                        if (link.StartsWith("callout:"))
                            text.Append("<callout ref=\"" + current.Formatting.Url.Substring(9) + "\">");
                        else if (link.StartsWith("#"))
                            text.Append("<crossRef ref=\"" + current.Formatting.Url.Substring(1) + "\">");
                        else
                            text.Append("<link url=\"" + current.Formatting.Url + "\">");
                    }
                    if ((transform & QFormattingStyle.Subscript) != 0 && (state & QFormattingStyle.Subscript) == 0)
                        text.Append("<sub>");
                    if ((transform & QFormattingStyle.Superscript) != 0 && (state & QFormattingStyle.Superscript) == 0)
                        text.Append("<sup>");
                    if ((transform & QFormattingStyle.Underline) != 0 && (state & QFormattingStyle.Underline) == 0)
                        text.Append("<u>");
                }

                // The span's full style becomes the open state, because each bit it needs was
                // either already open or has just been opened.
                state = opened;
                // Spans are consumed in order from k, so their lengths have to cover the text
                // without gaps; a length that runs past the end makes Substring throw.
                text.Append(formattedText.Text.Substring(k, length));
                k += length;
            }
            // Tags still open after the last span are closed against that span.
            if (state != QFormattingStyle.None)
                GenerateCloseTags(text, state, formattedText.Spans.Count);
            return text.ToString();
        }

        /// <summary>
        /// Registers the original-to-clone pair before copying members, so the pair is already in
        /// modelMapping while they are copied; Dictionary.Add throws if this model is already
        /// mapped. The clone is built from parent alone, so its parser has null URIs.
        /// </summary>
        public override IQModel DeepClone(Dictionary<IQModel, IQModel> modelMapping, IQModel parent)
        {
            QModelText model = new QModelText(parent);
            modelMapping.Add(this, model);
            model.DeepCloneMembers(modelMapping, this);
            return model;
        }

        /// <summary>
        /// Specifies whether the text control allows users to enter multiple lines of text.
        /// </summary>
        public bool IsMultiline {
            get
            {
                // A null backing value means it was never set; the first read stores true and
                // returns it.
                if (!isMultiline.HasValue)
                    isMultiline = true;
                return isMultiline.Value;
            }
            set => isMultiline = value;
        }

        public string Text {
            get
            {
                AcquireReadLock();
                try
                {
                    return formattedText.Text;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
            set
            {
                AcquireWriteLock();
                try
                {
                    // The formatted content is replaced by a fresh QFormattedText that holds only
                    // value. The plain string also becomes the tagged form, so FormattedText
                    // returns it as is without regenerating it.
                    if (value != formattedText.Text)
                    {
                        formattedText = new QFormattedText();
                        formattedText.Append(value);
                        taggedText = value;
                        // SetFullText takes the write lock again while this setter still holds it.
                        SetFullText();
                    }
                }
                finally
                {
                    ReleaseWriteLock();
                }
            }
        }

        public string FormattedText {
            get
            {
                AcquireReadLock();
                try
                {
                    // SetFormattedText(QFormattedText) clears taggedText, and a clone copies the
                    // original's value. The markup is then rebuilt from the spans once and cached
                    // until the next content change.
                    if (taggedText == null)
                        taggedText = GenerateTaggedText();
                    return taggedText;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
            set
            {
                AcquireWriteLock();
                try
                {
                    // Unchanged markup is skipped, so assigning the same string again neither
                    // reparses it nor rebuilds FullText.
                    if (value != taggedText)
                    {
                        taggedText = value;
                        formattedText = parser.Parse(value);
                        SetFullText();
                    }
                }
                finally
                {
                    ReleaseWriteLock();
                }
            }
        }

        /// <summary>
        /// Unlike the FormattedText setter, this parses and rebuilds FullText even for unchanged
        /// markup, and it passes preserveWhitespace to the parser.
        /// </summary>
        public void SetFormattedText(string text, bool preserveWhitespace = false)
        {
            AcquireWriteLock();
            try
            {
                taggedText = text;
                formattedText = parser.Parse(text, preserveWhitespace);
                SetFullText();
            }
            finally
            {
                ReleaseWriteLock();
            }
        }

        public void SetFormattedText(QFormattedText text)
        {
            AcquireWriteLock();
            try
            {
                // Clearing the markup defers GenerateTaggedText until FormattedText is next read.
                taggedText = null;
                formattedText = text;
                SetFullText();
            }
            finally
            {
                ReleaseWriteLock();
            }
        }

        public event QValueChangedHandler<QFormattedText> OnFullTextChanged;

        public void FullTextChanged(QFormattedText text)
        {
            throw new InvalidOperationException();
        }

        public QFormattedText FullText {
            get
            {
                AcquireReadLock();
                try
                {
                    return fullText;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
            private set
            {
                bool enqueueEvent = false;
                AcquireWriteLock();
                try
                {
                    if (value != fullText)
                    {
                        fullText = value;
                        enqueueEvent = true;
                    }
                }
                finally
                {
                    ReleaseWriteLock();
                }
                // Only a real change raises the event, and only when a handler is attached, after
                // the lock has been released.
                if (enqueueEvent)
                    if (OnFullTextChanged != null)
                        DoPropertyEvent(FullTextChangedAction, null, "FullText");
            }
        }

        public QFormattedText PreText {
            get
            {
                AcquireReadLock();
                try
                {
                    return preText;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
            set
            {
                AcquireWriteLock();
                try
                {
                    // Only a different value triggers SetFullText; SetFormattedPreText rebuilds
                    // every time.
                    if (value != preText)
                    {
                        preText = value;
                        SetFullText();
                    }
                }
                finally
                {
                    ReleaseWriteLock();
                }
            }
        }

        public QFormattedText PostText {
            get
            {
                AcquireReadLock();
                try
                {
                    return postText;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
            set
            {
                AcquireWriteLock();
                try
                {
                    if (value != postText)
                    {
                        postText = value;
                        SetFullText();
                    }
                }
                finally
                {
                    ReleaseWriteLock();
                }
            }
        }

        public void SetFormattedPreText(string text, bool preserveWhitespace = false)
        {
            AcquireWriteLock();
            try
            {
                preText = parser.Parse(text, preserveWhitespace);
                SetFullText();
            }
            finally
            {
                ReleaseWriteLock();
            }
        }

        public void SetFormattedPostText(string text, bool preserveWhitespace = false)
        {
            AcquireWriteLock();
            try
            {
                postText = parser.Parse(text, preserveWhitespace);
                SetFullText();
            }
            finally
            {
                ReleaseWriteLock();
            }
        }

        /// <summary>
        /// Builds a new object from pre-text, main text and post-text, appended in that order, so a
        /// FullText object handed out earlier is not altered by this method. It raises the event
        /// without checking whether the result differs.
        /// </summary>
        private void SetFullText()
        {
            QFormattedText text = new QFormattedText();
            AcquireWriteLock();
            try
            {
                text.Append(preText);
                text.Append(formattedText);
                text.Append(postText);
                fullText = text;
            }
            finally
            {
                ReleaseWriteLock();
            }
            // The event goes out after this method's own release, but when a setter is the caller,
            // that setter's outer write lock is still held at this point.
            if (OnFullTextChanged != null)
                DoPropertyEvent(FullTextChangedAction, null, "SetFullText");
        }

        /// <summary>
        /// DeepClone calls this after the mapping entry exists. formattedText and fullText pass
        /// through the QFormattedText constructor, while preText and postText are assigned
        /// directly; the parser and isMultiline keep what the new instance's Initialize left.
        /// </summary>
        public void DeepCloneMembers(Dictionary<IQModel, IQModel> modelMapping, QModelText original)
        {
            base.DeepCloneMembers(modelMapping, original);
            this.taggedText = original.taggedText;
            this.formattedText = new QFormattedText(original.formattedText);
            this.preText = original.preText;
            this.postText = original.postText;
            this.fullText = new QFormattedText(original.fullText);
        }

        /// <summary>
        /// The markup form of the main text; null means it has to be regenerated from
        /// formattedText.
        /// </summary>
        private string taggedText;
        private QFormattedText formattedText;
        private QFormattedText preText;
        private QFormattedText postText;
        /// <summary>
        /// The joined preText, formattedText and postText, refreshed by SetFullText.
        /// </summary>
        private QFormattedText fullText;
        private QDocumentTextParser parser;
        private Action FullTextChangedAction;
        private bool? isMultiline;
    }
}

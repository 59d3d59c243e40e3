/*
 * Applies parsed text to a text model. It first adds any automatic numbering the model's style
 * yields. It then fills the stored formatted text with dynamic spans and hands the result to the
 * model. Dynamic span text is computed from the current source context and model at apply time,
 * with whitespace collapsed, and is inserted at each span's start with that span's formatting.
 * Parser errors raised while applying are rethrown with their positions rebased onto this
 * reference's context. DeepClone produces a copy bound to the mapped model.
 */
using System.Collections.Generic;
using System.Text;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Utilities;

namespace Cyvator.qdex.Core.Parser
{
    public class QParserReferenceText : QParserReference
    {
        /// <summary>
        /// Formatted text built by the parser. When it is null, Apply leaves the model's formatted
        /// text unchanged.
        /// </summary>
        private QFormattedText text;
        /// <summary>
        /// Spans whose text is only known when Apply runs; a null list skips the insertion step.
        /// </summary>
        private IList<QFormattedDynamicSpan> dynamicSpans;

        public QParserReferenceText(QSourceContext context, IQModelText model, QFormattedText text, IList<QFormattedDynamicSpan> dynamicSpans)
            : base(context, model)
        {
            this.text = text;
            this.dynamicSpans = dynamicSpans;
        }

        public override void Apply()
        {
            try
            {
                // This local shadows the field of the same name, so the field is reached only as
                // this.text below.
                IQModelText text = (IQModelText)model;
                string autoNumber;
                // Prefix puts the number and one space before the text, and Suffix puts one space
                // and the number after it; any other location adds nothing. For example, number
                // "2.1" with Prefix gives the pre-text "2.1 ".
                switch (text.Style.GetAutoNumbering(context, out autoNumber))
                {
                case QNumberingLocation.Prefix:
                    text.SetFormattedPreText(autoNumber + " ", true);
                    break;
                case QNumberingLocation.Suffix:
                    text.SetFormattedPostText(" " + autoNumber, true);
                    break;
                default:
                    break;
                }
                if (dynamicSpans != null)
                {
                    foreach (QFormattedDynamicSpan dynamicSpan in dynamicSpans)
                    {
                        string dynamicText = dynamicSpan.GetDynamicText(context, text);
                        StringBuilder sb = new System.Text.StringBuilder(dynamicText.Length);
                        // Starts true so leading whitespace is dropped. Each later run of
                        // whitespace becomes one space, including a trailing run. For example, "
                        // a \t b  " becomes "a b ".
                        bool isNewWhiteSpace = true;
                        for (int i = 0; i < dynamicText.Length; ++i)
                        {
                            char ch = dynamicText[i];
                            if (char.IsWhiteSpace(ch))
                            {
                                if (!isNewWhiteSpace)
                                {
                                    isNewWhiteSpace = true;
                                    sb.Append(' ');
                                }
                            }
                            else
                            {
                                isNewWhiteSpace = false;
                                sb.Append(ch);
                            }
                        }
                        // Spans are inserted in list order, each at its own Start position in the
                        // field's text.
                        this.text.Insert(dynamicSpan.Start, sb.ToString(), dynamicSpan.Formatting);
                    }
                }
                if (this.text != null)
                {
                    text.SetFormattedText(this.text);
                }
            }
            catch (QParserException e)
            {
                // When the context has no file name, the inner error's position is shifted by this
                // context: line = context line + inner line - 1, and the context column is added
                // only when the error is on the inner first line. For example, context 10:5 with
                // inner 1:3 gives 10:8, and inner 3:4 gives 12:4. Otherwise the inner context is
                // kept as it is.
                throw new QParserException(string.IsNullOrEmpty(context.FileName) ?
                    new QSourceContext(context.FileName, context.LineNumber + e.Context.LineNumber - 1, (e.Context.LineNumber > 1 ? 0 : context.Column) + e.Context.Column) :
                    e.Context, e.Message, e.InnerException);
            }
        }

        /// <summary>
        /// Copies the text through its copy constructor and looks up the cloned model in
        /// modelMapping, whose indexer throws when the model is absent. The context and the dynamic
        /// span list are shared with this instance.
        /// </summary>
        public override QParserReference DeepClone(Dictionary<IQModel, IQModel> modelMapping)
        {
            QFormattedText text = null;
            if (this.text != null)
            {
                text = new QFormattedText(this.text);
            }
            return new QParserReferenceText(context, (IQModelText)modelMapping[model], text, dynamicSpans);
        }
    }
}

/*
 * A parser-side model node holding a style set, built either standalone or with a parent style
 * set. Its cascading flag starts false.
 */
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Parser
{
    public class QParserStyleSet : QModel
    {
        public readonly QStyleSet Styles;
        /// <summary>
        /// Left false by both constructors; callers set it afterwards.
        /// </summary>
        public bool IsCascading;

        public QParserStyleSet()
        {
            Styles = new QStyleSet();
            IsCascading = false;
        }
        public QParserStyleSet(IQStyleSet parent)
        {
            Styles = new QStyleSet(parent);
            IsCascading = false;
        }
    }
}

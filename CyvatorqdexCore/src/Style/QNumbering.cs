/*
 * Holds the numbering settings that QStyleSet.GetNumbering reads. Mode chooses between the full
 * parent chain and a single counter, Counter names that counter, UseSuffix picks a suffix over a
 * prefix, and ApplyPattern wraps the resulting text.
 */
using System.Text.RegularExpressions;

namespace Cyvator.qdex.Core.Style
{
    public class QNumbering
    {
        public QNumberingMode Mode { get; internal set; }

        public QNumberingStyle Style { get; internal set; }

        public QStyleKey Counter { get; internal set; }

        // Pattern in which '#' is replaced by the counter text.
        public string Pattern { get; internal set; }

        public bool UseSuffix { get; internal set; }

        public QNumbering()
        {
            Mode = QNumberingMode.Hierarchical;
            Style = QNumberingStyle.Decimal;
            Counter = QStyleKey.None;
            Pattern = "#";
            UseSuffix = false;
        }

        /// <summary>
        /// For example, Pattern "(#)" with "2.1" gives "(2.1)".
        /// </summary>
        public string ApplyPattern(string counterValue)
        {
            return substitution.Replace(Pattern, counterValue); // Replace # for number.
        }

        private static readonly Regex substitution = new Regex(@"(?!\\)#");

    }
}

/*
 * A section subset used as a page footer, adding nothing beyond its type.
 */
namespace Cyvator.qdex.Core.Models
{
    public class QModelPageFooter : QModelSectionSubset
    {
        public QModelPageFooter(IQModel parent, IQModelSection section)
            : base(parent, section)
        { }

        public QModelPageFooter(IQModel parent, QModelSectionSubset subset)
            : base(parent, subset)
        { }
    }
}

/*
 * A section subset used as a page header, adding nothing beyond its type.
 */
namespace Cyvator.qdex.Core.Models
{
    public class QModelPageHeader : QModelSectionSubset
    {
        public QModelPageHeader(IQModel parent, IQModelSection section)
            : base(parent, section)
        { }

        public QModelPageHeader(IQModel parent, QModelSectionSubset subset)
            : base(parent, subset)
        { }
    }
}

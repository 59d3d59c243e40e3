/*
 * A page-break model with no state of its own, so cloning only registers the copy in modelMapping
 * and copies the base members.
 */
namespace Cyvator.qdex.Core.Models
{
    public class QModelPageBreak : QModel, IQModelPageBreak
    {
        public QModelPageBreak(IQModel parent)
            : base(parent)
        { }

        public QModelPageBreak()
            : base()
        { }

        public override IQModel DeepClone(System.Collections.Generic.Dictionary<IQModel, IQModel> modelMapping, IQModel parent)
        {
            var pageBreak = new QModelPageBreak(parent);
            modelMapping.Add(this, pageBreak);
            pageBreak.DeepCloneMembers(modelMapping, this);
            
            return pageBreak;
        }
    }
}

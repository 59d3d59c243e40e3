/*
 * Option model with no state beyond its button base, kept as its own type; cloning preserves that
 * type by constructing a QModelOption rather than a plain button.
 */
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Models
{
    public class QModelOption : QModelButton, IQModelOption, IQDeepClone<QModelOption, IQModel>
    {
        public QModelOption(IQModel parent) : base(parent)
        {
        }

        public QModelOption()
        {
        }

        public override IQModel DeepClone(Dictionary<IQModel, IQModel> modelMapping, IQModel parent)
        {
            // The copy takes the new parent and a style scope derived from that parent, and
            // DeepCloneMembers then fills in the button fields, the name and a new ID.
            QModelOption clone = new QModelOption(parent);
            modelMapping.Add(this, clone);
            clone.DeepCloneMembers(modelMapping, this);
            return clone;
        }

        #region IQDeepClone<QModelOption, IQModel> Members

        /// <summary>
        /// Deep clones members on the QModelOption class
        /// </summary>
        public void DeepCloneMembers(Dictionary<IQModel, IQModel> modelMapping, QModelOption original)
        {
            base.DeepCloneMembers(modelMapping, original);
        }

        #endregion
    }
}

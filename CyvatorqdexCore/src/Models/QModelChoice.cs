/*
 * Choice model that adds no state to a button and exists as a distinct type; cloning keeps that
 * type by constructing a QModelChoice and copying all of the button state.
 */
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Models
{
    public class QModelChoice : QModelButton, IQModelChoice, IQDeepClone<QModelChoice, IQModel>
    {
        public QModelChoice(IQModel parent) : base(parent)
        {
        }

        public QModelChoice()
        {
        }

        public override IQModel DeepClone(Dictionary<IQModel, IQModel> modelMapping, IQModel parent)
        {
            QModelChoice clone = new QModelChoice(parent);
            // The pair is registered before any member is copied, so the mapping already holds
            // this choice while its members are cloned.
            modelMapping.Add(this, clone);
            clone.DeepCloneMembers(modelMapping, this);
            return clone;
        }

        #region IQDeepClone<QModelChoice, IQModel> Members

        /// <summary>
        /// Deep clones members on the QModelChoice class.
        /// </summary>
        public void DeepCloneMembers(Dictionary<IQModel, IQModel> modelMapping, QModelChoice original)
        {
            base.DeepCloneMembers(modelMapping, original);
        }

        #endregion
    }
}

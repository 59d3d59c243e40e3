/*
 * Header section that also records a list of parser references; both constructors create the list
 * empty, and the header's clone copies it.
 */
using System.Collections.Generic;
using Cyvator.qdex.Core.Parser;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Defines a structured header section in the QML document
    /// </summary>
    public class QModelHeader : QModelSection, IQModelHeader, IQDeepClone<QModelHeader, IQModel>
    {
        public readonly List<QParserReference> References;

        public QModelHeader()
            : base(1)
        {
            References = new List<QParserReference>();
        }

        public QModelHeader(IQModel parent)
            : base(parent, 1)
        {
            References = new List<QParserReference>();
        }

        public override IQModel DeepClone(Dictionary<IQModel, IQModel> modelMapping, IQModel parent)
        {
            // The clone is created under the given parent and registered in the mapping before any
            // member is copied.
            QModelHeader clone = new QModelHeader(parent);
            modelMapping.Add(this, clone);
            clone.DeepCloneMembers(modelMapping, this);
            return clone;
        }

        #region IQDeepClone<QModelHeader, IQModel> Members

        /// <summary>
        /// Deep clones members on the QModelHeader class
        /// </summary>
        public void DeepCloneMembers(Dictionary<IQModel, IQModel> modelMapping, QModelHeader original)
        {
            // The base clone step runs first, so any entries it adds to modelMapping are in place
            // when each reference is cloned with that same mapping.
            base.DeepCloneMembers(modelMapping, original);
            foreach (QParserReference reference in original.References)
            {
                QParserReference referenceClone = reference.DeepClone(modelMapping);
                References.Add(referenceClone);
            }
        }

        #endregion
    }
}

/*
 * Composite model that keeps an ordered list of child models, exposes it through a cached
 * read-only view, and finds children by name or by 1-based position. QModel.GetReferencedModel
 * uses GetChild to descend a dotted reference. Disposal removes the children before the base runs,
 * and cloning copies the base state before it clones each child.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Defines a group composition structure for QML
    /// </summary>
    public class QModelGroup : QModel, IQModelGroup
    {
        /// <summary>
        /// Subclasses may edit this list directly, as the figure does, and the read-only view
        /// reflects those edits.
        /// </summary>
        protected List<IQModel> children;
        private IList<IQModel> readonlyChildren;

        /// <inheritdoc />
        public QModelGroup(IQModel parent)
            : base(parent)
        {
            children = new List<IQModel>();
        }

        public QModelGroup()
        {
            children = new List<IQModel>();
        }

        protected QModelGroup(IQStyleSet style)
            : base(style)
        {
            children = new List<IQModel>();
        }

        /// <inheritdoc />
        public IList<IQModel> Children
        {
            get
            {
                // The wrapper is built once and stays a live view over the list, so later
                // additions appear in it without rebuilding it.
                if (readonlyChildren == null)
                    readonlyChildren = new ReadOnlyCollection<IQModel>(children);
                return readonlyChildren;
            }
        }

        /// <inheritdoc />
        public IQModel Child(int index)
        {
            // Positions are 1-based: with three children, Child(1) returns children[0] and
            // Child(3) returns children[2], while 0 or 4 throws.
            if (index < 1 || index > children.Count)
                throw new System.ArgumentOutOfRangeException("index");
            return children[index - 1];
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                while (Children.Count > 0)
                {
                    // Each pass takes the first remaining child, disposing it before removing it,
                    // until the list is empty.
                    IQModel child = Children[0];
                    child.Dispose();
                    children.Remove(child);
                }
            base.Dispose(disposing);
        }

        #region IQModelGroup Members

        /// <inheritdoc />
        public virtual void AddChild(IQModel child)
        {
            if (children == null)
                children = new List<IQModel>();
            children.Add(child);
        }

        #endregion

        #region IQModel Members

        /// <inheritdoc />
        public virtual IQModel GetChild(string name)
        {
            // Returns the first direct child with an equal name, or null when none matches;
            // grandchildren are not searched.
            return children.Find(c => c.Name == name);
        }

        /// <inheritdoc />
        public virtual object this[string name]
        {
            get { return GetChild(name); }
        }

        #endregion

        #region IQDeepClone<QModelGroup, IQModel> Members

        /// <summary>
        /// Deep clones members on the QModelGroup class
        /// </summary>
        public void DeepCloneMembers(Dictionary<IQModel, IQModel> modelMapping, QModelGroup original)
        {
            base.DeepCloneMembers(modelMapping, original);

            // Each child copy gets this group as its parent and is added through the virtual
            // AddChild, so the placement rules of a subclass apply to the copies.
            foreach (var child in original.children)
                AddChild(child.DeepClone(modelMapping, this));
        }

        #endregion
    }
}

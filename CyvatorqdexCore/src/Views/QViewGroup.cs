/*
 * Holds the child views of a group view and passes group-wide operations on to them. AddChild
 * appends children in insertion order, and style changes are forwarded to every child. Unload
 * unloads each child before clearing and dropping the list. FindView searches depth first: it
 * checks this view's bound model, then each child's own FindView in order, and returns the first
 * match.
 */
#region

using Cyvator.qdex.Core.Analytics;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Numerics;
using System;
using System.Collections.Generic;

using Math = System.Math;

#endregion

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    ///     Base Implementation for a <see cref="IQViewGroup" />
    /// </summary>
    public abstract class QViewGroup : QView, IQViewGroup
    {
        #region Private data

        private List<IQView> children;

        #endregion Private data

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="QViewGroup" /> class.
        /// </summary>
        /// <param name="model">Model.</param>
        protected QViewGroup(IQBindable model)
            : base(model)
        {
            children = new List<IQView>();
        }

        #endregion Constructor

        #region IQViewGroup

        /// <summary>
        ///     The Children of the group.
        /// </summary>
        /// <value>The children.</value>
        public IList<IQView> Children => children;

        /// <summary>
        ///     Loads the child.
        /// </summary>
        /// <param name="child">Child.</param>
        public virtual void AddChild(IQView child)
        {
            // Null children are ignored, so the list holds only non-null views and the loops below
            // need no null checks.
            if (child == null)
            {
                return;
            }

            children.Add(child);
        }
        #endregion IQViewGroup

        #region IQView
        public override void StyleChanged()
        {
            base.StyleChanged();

            if (children != null)
            {
                children.ForEach(x => x.StyleChanged());
            }
        }

        public override void Unload()
        {
            if (children != null)
            {
                children.ForEach(x => x.Unload());
                children.Clear();
                // Dropping the list makes Children return null afterwards; StyleChanged and a
                // repeated Unload check for that.
                children = null;
            }

            base.Unload();
        }
        public override IQView FindView(IQBindable model)
        {
            // The comparison is by reference, so the match is the view bound to that exact model
            // instance.
            if (boundModel == model)
            {
                return this;
            }

            foreach (var t in children)
            {
                IQView child = t.FindView(model);

                if (child != null)
                {
                    return child;
                }
            }

            return null;
        }
        #endregion IQView
    }
}

using System.Collections.Generic;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Class defining a table model.
    /// </summary>
    public class QModelTable : QModelGroup, IQModelTable
    {
        /// <summary>
        /// Constructs a table model, attached to its parent.
        /// </summary>
        /// <param name="parent"></param>
        public QModelTable(IQModel parent)
            : base(parent)
        {
            Initialize();
        }

        /// <summary>
        /// Constructs a table model.
        /// </summary>
        public QModelTable()
        {
            Initialize();
        }

        /// <summary>
        /// Checks the type of model being added as a child.
        /// </summary>
        /// <param name="child">The child model that needs to be added.</param>
        /// <exception cref="QException">Is thrown if the child model isn't a table row.</exception>
        public override void AddChild(IQModel child)
        {
            // Only table rows may be children; any other model type raises a QException.
            if (!(child is IQModelTableRow))
                throw new QException(string.Format(CoreResources.InvalidChild_Name_Parent, "IQModelTableRow", "QModelTable"));

            base.AddChild(child);
        }

        /// <summary>
        /// An array of floating point values that defines the width of every column in terms of percentages; must sum to 1.0.
        /// </summary>
        public float[] ColumnWidths
        {
            get; set;
        }

        /// <summary>
        /// Whether the table has grid lines.
        /// </summary>
        public bool GridLines
        {
            get; set;
        }

        /// <summary>
        /// Whether the table has a header row or not.
        /// </summary>
        public bool HasHeaderRow
        {
            get; internal set;
        }

        private void Initialize()
        {
            // New tables show grid lines and have no header row until set otherwise.
            GridLines = true;
            HasHeaderRow = false;
        }

        public override IQModel DeepClone(System.Collections.Generic.Dictionary<IQModel, IQModel> modelMapping, IQModel parent)
        {
            var clone = new QModelTable(parent);
            modelMapping.Add(this, clone);
            clone.DeepCloneMembers(modelMapping, this);
            return clone;
        }

        public void DeepCloneMembers(System.Collections.Generic.Dictionary<IQModel, IQModel> modelMapping, QModelTable original)
        {
            base.DeepCloneMembers(modelMapping, original);
            if (original.ColumnWidths != null)
            {
                // The array is copied so edits to the clone's widths do not alter the original's.
                ColumnWidths = (float[])original.ColumnWidths.Clone();
            }
            else
            {
                ColumnWidths = null;
            }

            GridLines = original.GridLines;
            HasHeaderRow = original.HasHeaderRow;
        }
    }
}

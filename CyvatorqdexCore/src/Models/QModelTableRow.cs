using System.Collections.Generic;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// A table row whose column count is the sum of the column spans of its cells.
    /// </summary>
    public class QModelTableRow : QModelGroup, IQModelTableRow
    {
        /// <summary>
        /// Constructs a row model, attached to its parent.
        /// </summary>
        /// <param name="parent"></param>
        public QModelTableRow(IQModel parent, bool isHeaderRow = false)
            : base(parent)
        {
            IsHeaderRow = isHeaderRow;
        }

        /// <summary>
        /// Constructs a row model.
        /// </summary>
        public QModelTableRow(bool isHeaderRow = false)
        {
            IsHeaderRow = isHeaderRow;
        }

        /// <summary>
        /// The number of columns that are in this row (given the setting of child ColumnSpans)
        /// </summary>
        public int NumberOfColumns
        {
            get;
            private set;
        }

        /// <summary>
        /// Whether the row is a header row or not.
        /// </summary>
        public bool IsHeaderRow { get; private set; }

        /// <summary>
        /// Checks the type of model being added as a child.
        /// </summary>
        /// <param name="child">The child model that needs to be added.</param>
        /// <exception cref="QException">Is thrown if the child model isn't a table data model.</exception>
        public override void AddChild(IQModel child)
        {
            IQModelTableData td = child as IQModelTableData;
            if (td == null)
                throw new QException("Table row model children must always be table data models.");

            base.AddChild(child);
            // The span is read when the cell is added; changing it later does not update
            // NumberOfColumns. E.g. cells spanning 1, 2 and 1 give 4 columns.
            NumberOfColumns += td.ColumnSpan;
        }

        public override IQModel DeepClone(System.Collections.Generic.Dictionary<IQModel, IQModel> modelMapping, IQModel parent)
        {
            // The header flag is passed as false here and copied from the original in
            // DeepCloneMembers.
            var clone = new QModelTableRow(parent, false);
            modelMapping.Add(this, clone);
            clone.DeepCloneMembers(modelMapping, this);
            return clone;
        }

        public void DeepCloneMembers(System.Collections.Generic.Dictionary<IQModel, IQModel> modelMapping, QModelTableRow original)
        {
            base.DeepCloneMembers(modelMapping, original);
            // Copied rather than recomputed, so the clone keeps the original's count.
            NumberOfColumns = original.NumberOfColumns;
            IsHeaderRow = original.IsHeaderRow;
        }
    }
}

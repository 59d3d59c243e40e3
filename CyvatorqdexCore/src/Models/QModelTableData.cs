namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Encapsulates a grouping of data within a QModelTableRow.
    /// </summary>
    public class QModelTableData : QModelGroup, IQModelTableData
    {
        /// <summary>
        /// Backing field for ColumnSpan, kept at 1 or more by the setter.
        /// </summary>
        private int columnSpan;

        /// <summary>
        /// Creates a QModelTableData model object.
        /// </summary>
        public QModelTableData()
        {
            Initialize();
        }

        /// <summary>
        /// Creates a QModelTableData model object of the given parent.
        /// </summary>
        /// <param name="parent"></param>
        public QModelTableData(IQModel parent)
            : base(parent)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Both spans default to 1, a single cell. RowSpan has no range check, unlike
            // ColumnSpan.
            ColumnSpan = 1;
            RowSpan = 1;
        }

        /// <summary>
        /// Specifies the number of columns that this piece of data should span.
        /// </summary>
        public int ColumnSpan
        {
            get
            {
                return columnSpan;
            }

            set
            {
                // Zero or negative spans raise a QException.
                if(value < 1)
                    throw new QException("The ColumnSpan property must be set to a positive integer.");

                columnSpan = value;
            }
        }

        /// <summary>
        /// Specifies the number of rows that this piece of data should span.
        /// </summary>
        public int RowSpan
        {
            get; set;
        }

        public override IQModel DeepClone(System.Collections.Generic.Dictionary<IQModel, IQModel> modelMapping, IQModel parent)
        {
            var clone = new QModelTableData(parent);
            modelMapping.Add(this, clone);
            clone.DeepCloneMembers(modelMapping, this);
            return clone;
        }

        public void DeepCloneMembers(System.Collections.Generic.Dictionary<IQModel, IQModel> modelMapping, QModelTableData original)
        {
            base.DeepCloneMembers(modelMapping, original);
            RowSpan = original.RowSpan;
            // Copied through the setter, so an original span below 1 would throw here.
            ColumnSpan = original.ColumnSpan;
        }
    }
}

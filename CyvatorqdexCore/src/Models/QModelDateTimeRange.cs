namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Describes the range between two moments in time
    /// </summary>
    public class QModelDateTimeRange : QModel
    {
        public QDateRange Range { get; private set; }

        public QModelDateTimeRange(IQModel parent)
            : base(parent)
        {
            // Every instance starts with its own empty range object.
            Range = new QDateRange();
        }
    }
}

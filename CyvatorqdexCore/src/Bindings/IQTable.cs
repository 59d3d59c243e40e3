using Cyvator.qdex.Core.Models;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// A binding to a table layout, which itself organizes view elements into a table.
    /// </summary>
    public interface IQTable : IQBindable, IQStylish, IQConcurrent
    {
        /// <summary>
        /// Returns a list of column widths. The values are between ]0.0, 1.0[.
        /// </summary>
        float[] ColumnWidths { get; }

        /// <summary>
        /// Returns true if the table layout should draw black lines around the cells.
        /// </summary>
        bool GridLines { get; }
    }
}

using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Binds to a model with the responsibility of injecting information about the way in which it is to be displayed 
    /// in a <see cref="IQTable"/> layout.
    /// </summary>
    public interface IQTableData : IQBindable, IQStylish, IQConcurrent
    {
        /// <summary>
        /// Returns the number of columns it spans
        /// </summary>
        int ColumnSpan { get; }

        /// <summary>
        /// Returns the number of rows it spans
        /// </summary>
        int RowSpan { get; }
    }
}

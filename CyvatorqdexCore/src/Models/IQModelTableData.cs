using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Scripting;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Instances of this interface are <see cref="IQModelTable"/> <see cref="IQModelTableRow"/> <see cref="IQModelTableData"/> instances that represent a
    /// cell in the document.
    /// </summary>
    public interface IQModelTableData : IQModelGroup, IQScriptScope, IQTableData
    {
        /// <summary>
        /// Number of columns and rows this cell covers; 1 covers only its own cell, so a value of 2
        /// merges it with the next one.
        /// </summary>
        int ColumnSpan { get; set; }
        int RowSpan { get; set; }
    }
}

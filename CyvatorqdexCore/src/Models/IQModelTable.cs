/*
 * Table group with settable column widths and grid lines, plus a read-only header flag.
 */
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelTable : IQModelGroup, IQTable
    {
        float[] ColumnWidths { get; set; }
        bool GridLines { get; set; }
        bool HasHeaderRow { get; }
    }
}

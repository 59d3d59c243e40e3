/*
 * Table row group that reports its column count and whether it is a header row.
 */
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Scripting;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelTableRow : IQModelGroup, IQScriptScope, IQTableRow
    {
        int NumberOfColumns { get; }
        bool IsHeaderRow { get; }
    }
}

using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    /// Table cell view, child of a table row view.
    /// </summary>
    public interface IQViewTableData : IQViewGroup, IQTableData
    {
    }
}

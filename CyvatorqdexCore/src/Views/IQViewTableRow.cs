using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    /// Table row view; its children are table data views.
    /// </summary>
    public interface IQViewTableRow : IQViewGroup, IQTableRow
    {
    }
}

using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    /// Table view; its children are table row views.
    /// </summary>
    public interface IQViewTable : IQViewGroup, IQTable
    {
    }
}

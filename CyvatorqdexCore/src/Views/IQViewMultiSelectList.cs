using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    /// Group of option views; its value holds the 1-based positions of the selected children.
    /// </summary>
    public interface IQViewMultiSelectList : IQViewGroup, IQMultiSelectList
    {
    }
}

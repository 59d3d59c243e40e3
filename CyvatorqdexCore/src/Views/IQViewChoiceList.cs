using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    /// Group of choice views; its value is the 1-based position of the selected child, 0 for none.
    /// </summary>
    public interface IQViewChoiceList : IQViewGroup, IQChoiceList
    {
    }
}

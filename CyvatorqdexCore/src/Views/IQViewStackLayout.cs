using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    /// Group view that stacks its children horizontally or vertically.
    /// </summary>
    public interface IQViewStackLayout : IQViewGroup, IQStackLayout
    {
    }
}

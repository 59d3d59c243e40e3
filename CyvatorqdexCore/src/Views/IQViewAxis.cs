using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    /// Axis view drawn as an element of its plot view.
    /// </summary>
    public interface IQViewAxis : IQViewPlotElement, IQAxis
    {
    }
}

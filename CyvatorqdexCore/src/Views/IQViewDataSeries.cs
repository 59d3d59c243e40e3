using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    /// Data series view drawn as an element of its plot view.
    /// </summary>
    public interface IQViewDataSeries<T> : IQViewPlotElement, IQDataSeries<T>
    {
    }
}

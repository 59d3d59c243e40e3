using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    /// Plot view; its children are the plot element views it draws.
    /// </summary>
    public interface IQViewPlot : IQViewGroup, IQPlot
    {
    }
}

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    /// A data series view that draws itself with OpenGL ES as an element of a plot's grid.
    /// </summary>
    public interface IQGLViewDataSeries<T> : IQViewDataSeries<T>, IQViewPlotElement
    {
    }
}

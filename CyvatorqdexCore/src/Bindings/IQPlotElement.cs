namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// A binding to anything drawn inside a <see cref="IQPlot"/>, such as an axis, a data series or a texture.
    /// </summary>
    public interface IQPlotElement : IQBindable, IQStylish, IQConcurrent
    {
    }
}

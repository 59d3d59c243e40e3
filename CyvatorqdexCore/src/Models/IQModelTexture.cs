using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Texture of a plot, made of its texture images; data series refer to it through their texture coordinates.
    /// </summary>
    public interface IQModelTexture : IQModelPlotElement, IQTexture
    {
    }
}

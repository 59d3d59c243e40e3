using System.Collections.Generic;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Represents an image that can be *layered* in with 2D data points. Typically used in scope plots.
    /// </summary>
    /// <remarks>
    /// \since 1.1
    /// </remarks>
    public interface IQTexture : IQBindable, IQStylish, IQConcurrent
    {
        /// <summary>
        /// Read-only access to all the available images for this.
        /// </summary>
        IList<IQTextureImage> Images { get; }

        /// <summary>
        /// Allows any internal structures to update. Used by <see cref="IQCanvasPlot"/>.
        /// </summary>
        /// <remarks>
        /// \since 1.3
        /// </remarks>
        void Update(QPlotEventArgs e = null);
    }
}

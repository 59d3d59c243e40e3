using Cyvator.qdex.Core.Data;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Binds to a model that's expected to manage one or more textures.
    /// </summary>
    /// <remarks>
    /// \since 1.2
    /// </remarks>
    public interface IQTextureCoordinates : IQBindable, IQStylish, IQConcurrent
    {
        /// <summary>
        /// Texture coordinates for texture at this point in a data series.
        /// </summary>
        IQCircularBuffer<QPoint> Points { get; }

        /// <summary>
        /// Texture to apply using these coordinates.
        /// </summary>
        IQTexture Texture { get; }

        /// <summary>
        /// Wrap mode in the horizontal direction.
        /// </summary>
        QTextureCoordinateWrapMode WrapS { get; }

        /// <summary>
        /// Wrap mode in the vertical direction.
        /// </summary>
        QTextureCoordinateWrapMode WrapT { get; }
    }
}

/*
 * Texture coordinates that hold a settable IQTexture reference.
 */
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelTextureCoordinates : IQTextureCoordinates
    {
        IQTexture Texture { get; set; }
    }
}

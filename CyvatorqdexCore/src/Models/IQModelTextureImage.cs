/*
 * Texture image whose MipMapLevel hides the inherited one and adds a setter.
 */
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Scripting;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelTextureImage : IQTextureImage
    {
        new int MipMapLevel { get; set; }
    }
}

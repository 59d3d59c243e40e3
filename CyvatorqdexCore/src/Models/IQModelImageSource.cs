/*
 * Image model exposing settable ImageSource and AlternateText strings, both marked QScriptable.
 */
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelImageSource : IQModel, IQImageSource
    {
        [QScriptable]
        string ImageSource { get; set; }

        [QScriptable]
        string AlternateText { get; set; }
    }
}

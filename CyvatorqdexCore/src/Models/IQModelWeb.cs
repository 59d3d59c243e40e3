/*
 * Web view model whose Url hides the inherited one and is marked QScriptable.
 */
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Scripting;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelWeb : IQModel, IQWeb
    {
        [QScriptable]
        new string Url { get; set; }
    }
}

/*
 * Stack layout group whose Orientation hides the inherited one and is marked QScriptable.
 */
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Scripting;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelStackLayout : IQModelGroup, IQScriptScope, IQStackLayout
    {
        [QScriptable]
        new QLayout.Orientation Orientation { get; set; }
    }
}

/*
 * Multi-select list group whose Value is a vector; it hides the inherited Value and is marked
 * QScriptable.
 */
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Scripting;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelMultiSelectList : IQModelGroup, IQMultiSelectList, IQValue<vector>
    {
        [QScriptable]
        new vector Value { get; set; }
    }
}

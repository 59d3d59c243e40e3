using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Scripting;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Instances of this interface represent a text box source widget.
    /// </summary>
    public interface IQModelTextInput : IQModel, IQTextInput, IQMultiline, IQBidirectionalText
    {
        [QScriptable]
        new bool IsMultiline { get; set; }

        [QScriptable]
        new string PlaceholderText { get; set; }
    }
}

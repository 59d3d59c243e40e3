using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    /// Text input view; typed text reaches the model through OnTextChanged.
    /// </summary>
    public interface IQViewTextInput : IQView, IQTextInput
    {
    }
}

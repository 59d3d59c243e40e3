using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    /// Formatted text view.
    /// </summary>
    public interface IQViewText : IQView, IQText
    {
    }
}

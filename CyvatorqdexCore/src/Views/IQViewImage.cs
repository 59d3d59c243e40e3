using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    /// Image view; taps reach the model through OnTap.
    /// </summary>
    public interface IQViewImage : IQView, IQImage
    {
    }
}

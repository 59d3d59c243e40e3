using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    /// Web view showing the page at the model's URL.
    /// </summary>
    public interface IQViewWeb : IQView, IQWeb
    {
    }
}

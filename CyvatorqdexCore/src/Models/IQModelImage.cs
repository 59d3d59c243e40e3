using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Image that can be tapped, and inspected when InspectEnabled is set.
    /// </summary>
    public interface IQModelImage : IQModelImageSource, IQImage
    {
    }
}

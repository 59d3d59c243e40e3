using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Button used as one choice of a choice list.
    /// </summary>
    public interface IQModelChoice : IQModelButton, IQChoice
    {
    }
}

using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Button used as one option of a multi-select list.
    /// </summary>
    public interface IQModelOption : IQModelButton, IQOption
    {
    }
}

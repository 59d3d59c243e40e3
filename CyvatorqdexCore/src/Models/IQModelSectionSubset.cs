/*
 * Stack layout tied to a read-only IQModelSection.
 */
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelSectionSubset : IQModelStackLayout, IQSectionSubset
    {
        IQModelSection Section { get; }
    }
}

/*
 * Contract for models that have a settable IQModelText Title.
 */
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelTitle
    {
        IQModelText Title { get; set; }
    }
}

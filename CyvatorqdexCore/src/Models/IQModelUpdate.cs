/*
 * Declares an OnUpdate event that uses the UpdateHandler delegate.
 */
namespace Cyvator.qdex.Core.Models
{
    public interface IQModelUpdate
    {
        event UpdateHandler OnUpdate;
    }
}

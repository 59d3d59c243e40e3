/*
 * Titled model group that carries a read-only integer Level.
 */
namespace Cyvator.qdex.Core.Models
{
    public interface IQModelSection : IQModelGroup, IQModelTitle
    {
        int Level { get; }
    }
}

/*
 * Declares view data that carries one learning module, both readable and settable.
 */
using Cyvator.qdex.Core.Library;

namespace Cyvator.qdex.Core
{
    public interface IQDescriptionViewData
    {
        QLearningModule Module { get; set; }
    }
}

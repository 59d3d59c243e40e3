/*
 * System model with three initialization methods, whose outputs are read per port, either one
 * signal at a time or as a double array.
 */
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelSystem : IQModel
    {
        void InitializeSystem();
        void InitializeOutputs();
        void InitializeStates();

        double OutputAt(int port, int signal);
        double[] OutputsAt(int port);

        string SystemName { get; }
    }
}

/*
 * Simulation group that raises OnUpdate. Its asynchronous and loop modes are bool flags, and
 * Duration and Period are QScriptable doubles.
 */
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Scripting;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelSimulation : IQModelGroup, IQModelUpdate, IQSimulation
    {
        bool AsynchronousMode { get; set; }
        bool RunSimulationInLoop { get; set; }

        [QScriptable]
        double Duration { get; set; }

        [QScriptable]
        double Period { get; set; }
    }
}

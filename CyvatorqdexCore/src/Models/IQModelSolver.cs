/*
 * Solver model that raises OnUpdate, holds wait counters and a TimestepSynchronizer, and exposes
 * QScriptable AsynchronousMode and Period settings.
 */
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Scripting;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelSolver : IQModel, IQModelUpdate, IQScriptScope, IQSolver
    {
        [QScriptable]
        bool AsynchronousMode { get; set; }
        int WaitCount { get; set; }
        int WaitCountReset { get; set; }
        TimestepSynchronizer TimestepSync { get; }

        [QScriptable]
        double Period { get; set; }
    }
}

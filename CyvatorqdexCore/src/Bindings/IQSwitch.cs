/*
 * Binds a boolean switch: its value and the two-way ValueChanged event come from IQValue<bool>,
 * and TextOn and TextOff supply one label for each state.
 */
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Bindings
{
    public interface IQSwitch : IQBindable, IQStylish, IQConcurrent, IQValue<bool>
    {
        string TextOn { get; }

        string TextOff { get; }
    }
}

/*
 * Boolean switch model with an InitialValue, a QScriptable Value that hides the inherited one, and
 * Toggle.
 */
using System;

using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Scripting;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelSwitch : IQModel, IQSwitch, IQValue<Boolean>
    {
        Boolean InitialValue { get; set; }

        [QScriptable]
        new bool Value { get; set; }

        void Toggle();
    }
}

/*
 * Choice list group whose Int32 Value hides the inherited Value and is marked QScriptable.
 */
using System;

using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Scripting;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelChoiceList : IQModelGroup, IQChoiceList, IQValue<Int32>
    {
        [QScriptable]
        new Int32 Value { get; set; }
    }
}

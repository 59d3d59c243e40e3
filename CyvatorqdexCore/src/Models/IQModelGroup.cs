/*
 * Model group holding an IList of children, with AddChild and lookup by name through GetChild.
 */
using Cyvator.qdex.Core.Scripting;
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelGroup : IQModel, IQScriptScope
    {
        IList<IQModel> Children { get; }

        void AddChild(IQModel model);

        IQModel GetChild(string name);
    }
}

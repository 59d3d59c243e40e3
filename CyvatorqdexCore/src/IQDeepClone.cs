/*
 * Declares deep copying of an original's members, guided by a mapping between values of type I.
 */
using System.Collections.Generic;

namespace Cyvator.qdex.Core
{
    public interface IQDeepClone<T, I>
    {
        void DeepCloneMembers(Dictionary<I, I> mapping, T original);
    }
}

/*
 * Shared base for inline group managers, made of a Show flag and an Int32 Position.
 */
using System;

namespace Cyvator.qdex.Core.Library
{
    public interface IQInlineGroupManager
    {
        bool Show { get; }
        Int32 Position { get; }
    }
}

/*
 * Extends the inline group contract with a title, a message and a StateChanged event.
 */
using System;

namespace Cyvator.qdex.Core.Library
{
    public interface IQEmptyLibraryManager : IQInlineGroupManager
    {
        event EventHandler StateChanged;
        string Title { get; }
        string Message { get; }
    }
}

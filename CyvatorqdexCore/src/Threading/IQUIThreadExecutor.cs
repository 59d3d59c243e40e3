/*
 * Lets core code pass an Action to an implementation that runs it on the UI thread.
 */
using System;

namespace Cyvator.qdex.Core.Threading
{
    public interface IQUIThreadExecutor
    {
        void RunOnUIThread(Action eventAction);
    }
}

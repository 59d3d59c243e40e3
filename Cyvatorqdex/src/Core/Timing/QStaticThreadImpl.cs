/*
 * Passes sleep and yield calls straight to Thread, so each call blocks or yields the thread that
 * makes it.
 */
using System;
using System.Threading;
using Unity;

namespace Cyvator.qdex.Core.Timing
{
    public class QStaticThreadImpl : IQStaticThread
    {
        public void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        public void Sleep(TimeSpan timespan)
        {
            Thread.Sleep(timespan);
        }

        public void Yield()
        {
            Thread.Yield();
        }
    }
}

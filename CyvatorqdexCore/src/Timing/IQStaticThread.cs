/*
 * Abstracts static thread calls: sleeping for milliseconds or a TimeSpan, and yielding.
 */
using System;

namespace Cyvator.qdex.Core.Timing
{
    public interface IQStaticThread
    {
        void Sleep(int milliseconds);
        void Sleep(TimeSpan timespan);
        void Yield();
    }
}

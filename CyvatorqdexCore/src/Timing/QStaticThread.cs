using System;
using Unity;

namespace Cyvator.qdex.Core.Timing
{
    /// <summary>
    /// Static access to the platform's IQStaticThread, resolved from the context's container on
    /// first use.
    /// </summary>
    public static class QStaticThread
    {
        private static Lazy<IQStaticThread> instance = new Lazy<IQStaticThread>(() => QContext.Container.Resolve<IQStaticThread>());

        public static void Sleep(int milliseconds)
        {
            instance.Value.Sleep(milliseconds);
        }

        public static void Sleep(TimeSpan timespan)
        {
            instance.Value.Sleep(timespan);
        }

        public static void Yield()
        {
            instance.Value.Yield();
        }
    }
}

/*
 * Declares the QTimerExpiredHandler callback and a UI timer that raises OnUIUpdate and keeps
 * handlers registered per IQViewPager, which can be removed one at a time, per pager, or all at
 * once.
 */
using Cyvator.qdex.Core.Pager;

namespace Cyvator.qdex.Core.Timing
{
    public delegate void QTimerExpiredHandler();

    public interface IQUITimer
    {
        double UIUpdateComputationTimeMilliseconds { get; }

        event QTimerExpiredHandler OnUIUpdate;

        bool Start();
        void Stop();

        void AddUIUpdateDelegateForPager(IQViewPager pager, QTimerExpiredHandler handler);
        void RemoveUIUpdateDelegateForPager(IQViewPager pager, QTimerExpiredHandler handler);
        void RemoveAllUIUpdateDelegatesForPager(IQViewPager pager);
        void RemoveUIUpdateDelegates();
    }
}

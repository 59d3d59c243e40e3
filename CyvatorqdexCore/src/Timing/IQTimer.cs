/*
 * A disposable timer contract that pairs the Start, Stop and StopAndWait controls with an expiry
 * event and OnStateChanged, which reports QTimerState values; Recurring, WaitForCallbackCompletion
 * and MillisecondsDueTime are settable.
 */
using System;
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Timing
{
    public interface IQTimer : IDisposable
    {
        event QTimerExpiredHandler OnTimerExpired;
        event QValueChangedHandler<QTimerState> OnStateChanged;

        bool Recurring { get; set; }
        bool WaitForCallbackCompletion { get; set; }

        int MillisecondsDueTime { get; set; }

        bool Start();
        void Stop();
        void StopAndWait();
        void Sleep(int milliseconds);
    }
}

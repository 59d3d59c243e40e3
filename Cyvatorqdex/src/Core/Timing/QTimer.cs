/*
 * Wraps System.Timers.Timer in a state machine (Stopped, Running, Stopping) whose transitions are
 * reported through OnStateChanged, and calls OnTimerExpired on each tick. In the default mode,
 * ticks on pool threads may run the handler concurrently. With WaitForCallbackCompletion set,
 * ticks are counted in waitingEvents and run one after another by the thread that arrived first,
 * and that thread makes the final move to Stopped if Stop finds a callback in progress.
 * StopAndWait blocks on stopEvent until that move, and interval, recurrence and mode can change
 * only while Stopped.
 */
using System;
using System.Threading;
using Cyvator.qdex.Core.Bindings;
using Unity;

namespace Cyvator.qdex.Core.Timing
{
#region QTimer

    public class QTimer : IQTimer
    {
        private System.Timers.Timer timer;
        private volatile QTimerState state;
        private ManualResetEvent stopEvent;
        private int millisecondsDueTime;
        private Boolean recurring;
        private Boolean waitForCallbackCompletion;
        /// <summary>
        /// Caps the backlog: once more than ten ticks are pending, further ticks are dropped rather
        /// than counted, so the count tops out at 11.
        /// </summary>
        private const int maxWaitingEvents = 10;
        private volatile int waitingEvents;

        public string Name { get; private set; }

        private void TimerElapsedHandler(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The first tick to find waitingEvents at zero owns the loop below, and later ticks
            // only raise the count and return. If two ticks arrive during the first callback, the
            // count reaches 3. The owner then runs the callback twice more, decrementing 3 to 2, 2
            // to 1 and 1 to 0 before it leaves.
            if (waitForCallbackCompletion)
            {
                var stopped = false;
                lock (mutex)
                {
                    if (state != QTimerState.Running)
                        return;
                    if (waitingEvents > maxWaitingEvents)
                        return;
                    if (waitingEvents++ > 0)
                        return;
                }
                while (true)
                {
                    try
                    {
                        // A throwing handler is wrapped with the timer's name, alerted and logged,
                        // and the loop carries on.
                        OnTimerExpired?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        var newEx = new QException("Exception in timer [" + Name + "]:", ex);
                        QException.Alert(newEx);
                        QLog.LogException(this, newEx, QLogLevel.Error);
                    }
                    lock (mutex)
                    {
                        // Stop found a callback in progress and left the timer in Stopping, so
                        // this thread completes the stop. It sets the field rather than the State
                        // property and raises the event below, after the lock is released; stopped
                        // is true only if the state actually changed.
                        if (state != QTimerState.Running)
                        {
                            waitingEvents = 0;
                            stopped = (state != QTimerState.Stopped);
                            state = QTimerState.Stopped;
                            stopEvent.Set();
                            break;
                        }
                        --waitingEvents;
                        if (waitingEvents <= 0)
                        {
                            waitingEvents = 0;
                            break;
                        }
                    }
                }
                if (stopped && OnStateChanged != null)
                {
                    OnStateChanged(state);
                }
            }
            else
            {
                // No counting here, so overlapping ticks run the handler concurrently. The state
                // is read without the lock, so a tick racing with Stop may still call the handler
                // once.
                try
                {
                    // Copied to a local so the null check and the call see the same delegate even
                    // if a subscriber leaves in between.
                    QTimerExpiredHandler handler = OnTimerExpired;
                    if (handler != null && state == QTimerState.Running)
                    {
                        handler();
                    }
                }
                catch (Exception ex)
                {
                    QException.Alert(ex);
                    QLog.DebugException(this, ex, QLogLevel.Error);
                }
            }
        }

        public QTimer() : this("") { }

        /// <summary>
        /// Guards state transitions and waitingEvents. As a field initializer it is assigned before
        /// any constructor body runs, wherever it is declared.
        /// </summary>
        readonly private object mutex = new object();

        [Unity.InjectionConstructor]
        public QTimer(String name)
        {
            this.Name = name;
            // Defaults are recurring, concurrent callbacks and a one-second interval; stopEvent
            // starts unsignalled.
            recurring = true;
            waitForCallbackCompletion = false;
            millisecondsDueTime = 1000;
            stopEvent = new ManualResetEvent(false);
            timer = new System.Timers.Timer();
            timer.Elapsed += TimerElapsedHandler;
        }

        public event QValueChangedHandler<QTimerState> OnStateChanged;

        public QTimerState State
        {
            get { return state; }
            // The compare and the set are done atomically under mutex. The event is raised only on
            // a real change, so assigning the current state raises nothing.
            private set
            {
                Boolean valueChanged = false;
                lock (mutex)
                {
                    if (state != value)
                    {
                        state = value;
                        valueChanged = true;
                    }
                }
                if (valueChanged && OnStateChanged != null)
                {
                    OnStateChanged(value);
                }
            }
        }

        public void Dispose()
        {
            if (timer != null)
            {
                timer.Elapsed -= TimerElapsedHandler;
                timer.Close();
                timer = null;
            }
        }

        virtual public event QTimerExpiredHandler OnTimerExpired;

        virtual public bool Start()
        {
            // A Running timer reports true; a Stopping one reports false and is not restarted.
            if (state != QTimerState.Stopped)
                return state == QTimerState.Running;
            timer.Interval = millisecondsDueTime;
            timer.AutoReset = recurring;

            // Monitor locks are re-entrant, so the State setter locking mutex again does not
            // deadlock, but OnStateChanged for Running is raised while mutex is held.
            lock (mutex)
            {
                waitingEvents = 0;
                stopEvent.Reset();
                State = QTimerState.Running;
            }

            timer.Start();
            return true;
        }

        virtual public void Stop()
        {
            // Acts only on a Running timer; Stopping and Stopped are ignored.
            if (state != QTimerState.Running)
                return;
            State = QTimerState.Stopping;
            timer.Stop();
            lock (mutex)
            {
                // Zero means no callback is in progress, so the stop completes here; otherwise the
                // callback loop completes it after its current run. In the default mode the count
                // stays at zero, so StopAndWait returns without waiting for a handler call already
                // under way.
                if (waitingEvents == 0)
                {
                    State = QTimerState.Stopped;
                    stopEvent.Set();
                }
            }
        }

        public void StopAndWait()
        {
            Stop();
            // Blocks with no timeout until stopEvent is set by Stop or by the callback loop.
            stopEvent.WaitOne();
        }

        public Boolean Recurring
        {
            get { return recurring; }
            set
            {
                // Setting is refused in Stopping as well as Running.
                if (state != QTimerState.Stopped)
                    throw new QException(String.Format(CoreResources.PropertyCannotChangeWhileTimerRunning_Name, "Recurring"));
                recurring = value;
            }
        }

        public Boolean WaitForCallbackCompletion
        {
            get { return waitForCallbackCompletion; }
            set
            {
                if (state != QTimerState.Stopped)
                    throw new QException(String.Format(CoreResources.PropertyCannotChangeWhileTimerRunning_Name,
                                                       "WaitForCallbackCompletion"));
                waitForCallbackCompletion = value;
            }
        }

        public int MillisecondsDueTime
        {
            get { return millisecondsDueTime; }
            set
            {
                if (state != QTimerState.Stopped)
                    throw new QException(String.Format(CoreResources.PropertyCannotChangeWhileTimerRunning_Name,
                                                       "MillisecondsDueTime"));
                // Zero and negative values are rejected, so the interval handed to the timer in
                // Start is always positive.
                if (value <= 0)
                    throw new QException(String.Format(CoreResources.ArgumentOutOfRange_Name_Value,
                                                       "MillisecondsDueTime", value));
                millisecondsDueTime = value;
            }
        }

        /// <summary>
        /// Blocks only the calling thread and leaves the timer unaffected.
        /// </summary>
        public void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }
#endregion
}

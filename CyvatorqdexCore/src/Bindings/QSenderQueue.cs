/*
 * Runs enqueued actions one after another on at most one background task, started on demand by
 * Enqueue. The worker drains the queue and ends. When it finds the queue empty, it clears task
 * under the same lock, so the next Enqueue starts a fresh worker. Limit caps the actions waiting
 * to run. Dispose sets limit to 0, so every later Enqueue returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Queue for read/write actions by each binding property within a binding unit.
    /// </summary>
    public class QSenderQueue : IDisposable
    {
        Queue<Action> queue;
        object sync;
        Task task;
        /// <summary>
        /// Counts only pending actions; the action currently running is already dequeued.
        /// </summary>
        int limit;

        Action processActions;

        public QSenderQueue(int limit = Int32.MaxValue)
        {
            queue = new Queue<Action>();
            sync = new object();
            task = null;
            this.limit = limit;
            // Created once so every Task.Run reuses the same delegate.
            processActions = new Action(ProcessActions);
        }

        void ProcessActions()
        {
            Action action;
            while ((action = Dequeue()) != null)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    QException.Alert(e as QException, false);
                    QLog.DebugException(this, e, QLogLevel.Error);
                }
            }
        }

        public bool Enqueue(Action action)
        {
            lock (sync)
            {
                // At the limit the action is not queued and the caller gets false. After Dispose,
                // every call lands here.
                if (queue.Count >= limit)
                    return false;
                // Checked under the lock the worker uses to clear task, so an action can't be
                // queued just as the worker decides to exit.
                if (task == null)
                    task = Task.Run(processActions);
                queue.Enqueue(action);
                return true;
            }
        }

        public Action Dequeue()
        {
            lock (sync)
            {
                if (!queue.Any())
                {
                    // Clearing task while still holding the lock ends this worker and lets the
                    // next Enqueue start a new one.
                    task = null;
                    return null;
                }
                return queue.Dequeue();
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && sync != null)
            {
                lock (sync)
                {
                    // An action already running finishes. The worker's next Dequeue then finds the
                    // queue empty and stops.
                    limit = 0;
                    queue.Clear();
                    task = null;
                }
            }
        }
    }
}

/*
 * Runs keyed background actions and lets other code cancel them or fetch their cancellation source
 * by key. A single instance keeps a map from key to CancellationTokenSource. Every access to that
 * map, including the cancel callback and the task's own cleanup, takes one static lock.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyvator.qdex.Core.Services
{

    public class QTaskService : IQTaskService
    {
        private readonly Dictionary<String, CancellationTokenSource> taskMap;

        private static readonly object instanceLock = new object();
        /// <summary>
        /// Lazy creates the instance on first access to Instance, in its default thread-safe mode.
        /// </summary>
        private static Lazy<QTaskService> instance = new Lazy<QTaskService>(() => { return new QTaskService(); });
        public static QTaskService Instance { get { return instance.Value; } }

        protected QTaskService()
        {
            this.taskMap = new Dictionary<String, CancellationTokenSource>();
        }

        public bool AddTask(string key, Action action, Action cancellationAction = null)
        {
            lock (QTaskService.instanceLock)
            {
                // If the key is already in use, the method returns false and does not start the
                // new action.
                if (this.taskMap.ContainsKey(key))
                {
                    return false;
                }

                CancellationTokenSource tokenSource = new CancellationTokenSource();
                if (cancellationAction != null)
                {
                    tokenSource.Token.Register(cancellationAction);
                }
                // Cancelling removes the entry at once, even while the action may still run.
                // CancelTask calls Cancel under the lock, and Cancel runs this callback on the
                // same thread, so the callback re-enters the lock, which Monitor allows.
                tokenSource.Token.Register(() =>
                {
                    lock (QTaskService.instanceLock)
                    {
                        this.taskMap.Remove(key);
                    }
                });
                this.taskMap.Add(key, tokenSource);
                // Because the token is passed to Task.Run, a cancel before the task starts skips
                // the action. The action itself is not given the token, but it can look it up with
                // GetCancellationTokenSource.
                Task.Run(() => 
                {
                    try
                    {
                        action.Invoke();
                    }
                    finally
                    {
                        lock (QTaskService.instanceLock)
                        {
                            CancellationTokenSource current;
                            // Removes the entry only if it still belongs to this run, so a newer
                            // task added later under the same key is not dropped.
                            if (this.taskMap.TryGetValue(key, out current) && current == tokenSource)
                            {
                                this.taskMap.Remove(key);
                            }
                        }
                    }
                }, tokenSource.Token);
                return true;
            }
        }

        public bool RemoveTask(String key)
        {
            lock (QTaskService.instanceLock)
            {
                if (this.taskMap.ContainsKey(key))
                {
                    // Drops the key without cancelling the running action.
                    this.taskMap.Remove(key);
                    return true;
                }
                return false;
            }
        }

        public bool CancelTask(string key)
        {
            lock (QTaskService.instanceLock)
            {
                if (this.taskMap.ContainsKey(key))
                {
                    this.taskMap[key].Cancel();
                    return true;
                }
                return false;
            }
        }

        public CancellationTokenSource GetCancellationTokenSource(String key)
        {
            lock (QTaskService.instanceLock)
            {
                if (this.taskMap.ContainsKey(key))
                {
                    // Returns the live source, so callers can observe or cancel it; a missing key
                    // gives null.
                    return this.taskMap[key];
                }
                return null;
            }
        }

    }
}

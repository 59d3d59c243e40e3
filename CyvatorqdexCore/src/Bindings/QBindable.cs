using Cyvator.qdex.Core.Threading;
using Cyvator.qdex.Core.Utilities;
using System;
using System.Runtime.CompilerServices;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Base class for all bindings.
    /// Handles events and read/write lock implementations.
    /// <seealso cref="QSenderSet"/>
    /// <seealso cref="QSenderQueue"/>
    /// </summary>
    public abstract class QBindable : IQBindable, IQStylish, IQConcurrent
    {
        #region IQConcurrent Implementation

        /// <summary>
        /// Created in the constructor; the null checks below recreate it lazily only for the
        /// acquire calls.
        /// </summary>
        private QReaderWriterLock rwLock;

        #endregion

        #region IQStylish Implementation

        /// <inheritdoc/>
        public abstract void StyleChanged();

        #endregion

        #region Protected Constructors

        /// <summary>
        /// Base constructor.
        /// </summary>
        protected QBindable()
        {
            rwLock = new QReaderWriterLock();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Invokes an event in a non-recursive manner by recording property/event along with the model's instance.
        /// <remarks>Keeping track of all the possible delegates registered to an event routine is cumbersome and error-prone. This mechanism allows for the invokation of events where the delegates become a pseudo-implementation of two-way binding.</remarks>
        /// </summary>
        /// <param name="eventAction">Delegation to handle event operation.</param>
        /// <param name="queue">If not null, the event will be queued to be invoked at a later time.</param>
        /// <param name="propertyName">Name of the property associated with this event.</param>
        /// <returns>True if the event was executed/queued.  False if the event was already running.</returns>
        protected bool DoPropertyEvent(Action eventAction, QSenderQueue queue = null, [CallerMemberName] string propertyName = "")
        {
            // No handler means nothing ran, reported as false like a re-entrant call.
            if (eventAction == null)
            {
                return false;
            }
            else if (QSenderSet.Senders == null)
            {
                if (queue != null)
                {
                    // Queued events open their sender set when they run, not now, so they do not
                    // join the current chain.
                    queue.Enqueue(() =>
                    {
                        RunEvent(eventAction, propertyName);
                    });
                }
                else
                {
                    RunEvent(eventAction, propertyName);
                }
                return true;
            }
            else if (QSenderSet.Senders.AddSender(this, propertyName))
            {
                try
                {
                    eventAction();
                }
                finally
                {
                    // Removed in finally so an exception does not leave the pair blocked for later
                    // events.
                    QSenderSet.Senders.RemoveSender(this, propertyName);
                }
                return true;
            }
            return false;
        }

        private void RunEvent(Action eventAction, string propertyName)
        {
            QSenderSet.Initialize();
            // The root pair is registered so a cycle back to this property is refused.
            QSenderSet.Senders.AddSender(this, propertyName);
            try
            {
                eventAction();
            }
            finally
            {
                // Tears down the whole set, so the outermost call owns its lifetime.
                QSenderSet.Terminate();
            }
        }
        #endregion

        #region IQStylish Implementation

        /// <inheritdoc/>
        public event QStyleChangedHandler OnStyleChanged;

        /// <summary>
        /// Calls the OnStyleChanged delegate to synchronize changes in styling across bindings.
        /// </summary>
        protected void DoOnStyleChanged()
        {
            OnStyleChanged?.Invoke();
        }

        /// <inheritdoc/>
        protected bool StyleChangedListenersExist
        {
            get => OnStyleChanged != null;
        }

        #endregion

        #region IQConcurrent Implementation

        /// <inheritdoc/>
        public void AcquireReadLock()
        {
            if(rwLock == null)
            {
                rwLock = new QReaderWriterLock();
            }
            rwLock.EnterReadLock();
        }

        /// <inheritdoc/>
        public void UpgradeReadLock()
        {
            // Upgrade, downgrade and release assume a lock acquired earlier through
            // AcquireReadLock or AcquireWriteLock.
            rwLock.UpgradeReadLock();
        }

        /// <inheritdoc/>
        public void DowngradeWriteLock()
        {
            rwLock.DowngradeWriteLock();
        }

        /// <inheritdoc/>
        public void ReleaseReadLock()
        {
            rwLock.ExitReadLock();
        }

        /// <inheritdoc/>
        public void AcquireWriteLock()
        {
            if(rwLock == null)
            {
                rwLock = new QReaderWriterLock();
            }
            rwLock.EnterWriteLock();
        }

        /// <inheritdoc/>
        public void ReleaseWriteLock()
        {
            rwLock.ExitWriteLock();
        }

        /// <inheritdoc/>
        public virtual IQBindable GetReferencedModel(string reference)
        {
            // Subclasses that hold references must override; the base always throws.
            throw new NotImplementedException();
        }

        #endregion
    }
}

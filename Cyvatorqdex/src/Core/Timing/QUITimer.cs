/*
 * Builds on QTimer, preset to tick every 33 ms in serialised mode, and on each tick invokes
 * OnUIUpdate through eventAction. Start chooses the route: when the QContext container has an
 * IQUIThreadExecutor registered, each tick passes eventAction to its RunOnUIThread; otherwise the
 * event runs on the timer's own thread. Handlers are also recorded per IQViewPager in
 * uiUpdateHandlers so that all handlers of one pager can be removed together.
 */
using System.Collections.Generic;
using Cyvator.qdex.Core.Pager;
using Unity;

namespace Cyvator.qdex.Core.Timing
{
#region QUITimer

	/// <summary>
	/// This is an implementation for a UI timer.  The event <see cref="OnUIUpdate"/> is invoked
	/// on the UI thread and can be used to update the UI.
	/// </summary>
	public class QUITimer : QTimer, IQUITimer
    {
        private Cyvator.qdex.Core.QComputationTime ct;
		private System.Action eventAction;
        private Threading.IQUIThreadExecutor uiThreadExecutor;
        private Dictionary<IQViewPager, List<QTimerExpiredHandler>> uiUpdateHandlers;
        /// <summary>
        /// Starts as an empty delegate, so invoking the event needs no subscribers.
        /// </summary>
        public event QTimerExpiredHandler OnUIUpdate = () =>
        {
        };

        public QUITimer() : base("UI Timer")
        {
            // Allowed because the base constructor leaves the timer Stopped, and these setters
            // throw once it runs.
            MillisecondsDueTime = 33;
            Recurring = true;
            WaitForCallbackCompletion = true;
            uiUpdateHandlers = new Dictionary<IQViewPager, List<QTimerExpiredHandler>>();
			ct = new QComputationTime();

			// Built once and shared by both routes; any handler exception is alerted and logged so
			// it does not escape onto the timer or UI thread.
			eventAction = () =>
			{
                try
                {
                    OnUIUpdate?.Invoke();
                }
                catch (System.Exception ex)
                {
                    QException.Alert(ex);
					QLog.DebugException(this, ex, QLogLevel.Error);
                }
			};
		}

        public double UIUpdateComputationTimeMilliseconds { get; private set; }

        public void AddUIUpdateDelegateForPager(IQViewPager pager, QTimerExpiredHandler handler)
        {
            if (pager == null)
                return;

            if (!uiUpdateHandlers.ContainsKey(pager))
            {
                uiUpdateHandlers.Add(pager, new List<QTimerExpiredHandler>());
            }

            // Adding the same handler twice lists it twice and subscribes it twice.
            uiUpdateHandlers[pager].Add(handler);
            OnUIUpdate += handler;
        }

        public void RemoveUIUpdateDelegateForPager(IQViewPager pager, QTimerExpiredHandler handler)
        {
            if (pager == null || !uiUpdateHandlers.ContainsKey(pager))
                return;

            // Drops one subscription and the first matching list entry; a pager left with no
            // handlers is removed from the dictionary.
            OnUIUpdate -= handler;
            uiUpdateHandlers[pager].Remove(handler);

            if (uiUpdateHandlers[pager].Count == 0)
                uiUpdateHandlers.Remove(pager);
        }

        public void RemoveAllUIUpdateDelegatesForPager(IQViewPager pager)
        {
            if (pager == null || !uiUpdateHandlers.ContainsKey(pager))
                return;

            // Each -= removes only one subscription, so a handler also registered for another
            // pager stays subscribed for that pager.
            foreach (var delegateItem in uiUpdateHandlers[pager])
            {
                OnUIUpdate -= delegateItem; 
            }
            uiUpdateHandlers[pager].Clear();
            uiUpdateHandlers.Remove(pager);
        }

        public void RemoveUIUpdateDelegates()
        {
            foreach (var delegatesForPager in uiUpdateHandlers.Values)
            {
                delegatesForPager.Clear();
            }

            uiUpdateHandlers.Clear();
            // Replacing the event with an empty delegate also drops handlers subscribed directly
            // with +=, not only those recorded per pager.
            OnUIUpdate = () =>
            {
            };
        }

        private void DefaultHandler()
        {
            eventAction();
        }

	    private void UIThreadHandler()
	    {
	        uiThreadExecutor.RunOnUIThread(eventAction);
        }

		public override bool Start()
        {
            // The container is checked on every Start, so an executor registered later is picked
            // up from the next Start on.
            if (Unity.UnityContainerExtensions.IsRegistered<Threading.IQUIThreadExecutor>(Core.QContext.Container))
	        {
	            uiThreadExecutor = Core.QContext.Container.Resolve<Threading.IQUIThreadExecutor>();
                OnTimerExpired += UIThreadHandler;
	        }
	        else
	            OnTimerExpired += DefaultHandler;

			return base.Start();
        }

		public override void Stop()
		{
			base.Stop();
            // Both are removed because the route chosen by Start is not recorded; removing a
            // handler that was never added has no effect.
            OnTimerExpired -= DefaultHandler;
            OnTimerExpired -= UIThreadHandler;
        }
	}
#endregion
}

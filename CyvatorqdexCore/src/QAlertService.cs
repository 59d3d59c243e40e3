/*
 * Queues alerts and notifications so that one of each kind is on screen at a time, resolving the
 * views through QContext.Container. Show and ShowAsync enqueue an alert and display it only when
 * it is the sole entry. Each dismissal removes the head and shows the next, and WaitForAlertsAsync
 * returns a task that completes once the queue drains. Notifications sit in a second queue that a
 * recurring timer advances. One semaphore guards both queues and the waiter list, and it is
 * released before any view is shown.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity;
using Cyvator.qdex.Core.Timing;
using Cyvator.qdex.Core.State;

namespace Cyvator.qdex.Core
{
	public static class QAlertService
    {
		/// <summary>
		/// Single-slot lock over all the shared state below; it is not reentrant.
		/// </summary>
		private static SemaphoreSlim sync = new SemaphoreSlim (1, 1);
		/// <summary>
		/// The head is the alert on screen; it stays queued until dismissed, so a nonempty queue
		/// means one is showing.
		/// </summary>
		private static Queue<AlertInfo> alertMessages;
		/// <summary>
		/// Waiters from WaitForAlertsAsync, all completed and cleared when a dismissal empties the
		/// queue.
		/// </summary>
		private static List<TaskCompletionSource<bool>> taskCompletionList;
		private static Queue<string> notificationMessages;
		private static IQTimer notificationTimer;

		/// <summary>
		/// Keeps one queued alert's arguments so it can be built and shown when its turn comes.
		/// </summary>
		private class AlertInfo
		{
			public string Message { get; }

			public string Title { get; }

			public EventHandler<EventArgs> DismissedAction { get; }

			public AlertInfo(string message = null, string title = null, EventHandler<EventArgs> dismissedAction = null)
			{
				this.Message = message;
				this.Title = title;
				this.DismissedAction = dismissedAction;
			}
		}

		/// <summary>
		/// Creates an alert that can be displayed with a message, custom title, and/or specified callback method
		/// whenever the alert is dismissed. 
		/// </summary>
		/// <returns>A new <see cref="IQAlert"/> instance.</returns>
		/// <param name="message">Message.</param>
		/// <param name="title">Title.</param>
		/// <param name="dismissedAction">Action to execute whenever the alert is dismissed.</param>
		private static IQAlert CreateAlert(string message = null, string title = null, EventHandler<EventArgs> dismissedAction = null)
		{
			// A null or empty title or message leaves whatever the resolved view already holds.
			IQAlert alert = QContext.Container.Resolve<IQAlert>();

			if (!string.IsNullOrEmpty(title))
			{
				alert.Title = title;
			}

			if (!string.IsNullOrEmpty(message))
			{
				alert.Message = message;
			}

			if(dismissedAction != null)
			{
				alert.OnDismissed += dismissedAction;
			}

			return alert;
		}

		/// <summary>
		/// Creates a notification that can be displayed with a message, and/or specified callback method
		/// whenever the notification is dismissed.
		/// </summary>
		/// <returns>A new <see cref="IQNotificationBar"/> instance.</returns>
		/// <param name="message">Message.</param>
		/// <param name="dismissedAction">Action to execute whenever the notification is dismissed.</param>
		private static IQNotificationBar CreateNotification(string message = null, EventHandler<EventArgs> dismissedAction = null)
		{
			IQNotificationBar notification = QContext.Container.Resolve<IQNotificationBar>();

			if (!string.IsNullOrEmpty(message))
			{
				notification.SetMessage(message);
			}

			if (dismissedAction != null)
			{
				notification.OnDismissed += dismissedAction;
			}

			return notification;
		}

		private static void ShowAlert(string message, string title, EventHandler<EventArgs> dismissedAction)
		{
			IQAlert alert = CreateAlert(message, title, dismissedAction);

			// Added after the caller's handler, so that callback runs before the queue moves to
			// the next alert.
			alert.OnDismissed += (sender, e) => AlertDismissedHandler();
			alert.Show();
		}

		private static async Task ShowAlertAsync(string message, string title, EventHandler<EventArgs> dismissedAction)
		{
			IQAlert alert = CreateAlert(message, title, dismissedAction);

			alert.OnDismissed += (sender, e) => AlertDismissedHandler();
			await alert.ShowAsync();
		}

		public static void Show(string message, string title = null, bool forceShow = false, EventHandler<EventArgs> dismissedAction = null)
		{
			// Unless forced, the request is dropped when app state turns alert display off; if no
			// state manager resolves, it goes ahead.
			if (!forceShow)
			{
				IQStateManager state = QContext.Container.Resolve<IQStateManager>();
				if (state != null)
				{
					if (!state.CurrentAppState.DisplayExceptionMessagesInAlerts)
					{
						// ignore the alert request
						return;
					}
				}
			}

			bool showAlert = false;

            sync.Wait ();
            try
            {
                if (alertMessages == null)
                {
					alertMessages = new Queue<AlertInfo>();
                }

				// Only the last entry is compared: with [A] queued, Show(A) adds nothing and
				// Show(B) gives [A, B], which is shown after A is dismissed; on an empty queue the
				// count becomes 1 and A displays at once.
				if (!alertMessages.Any() || alertMessages.Last().Message != message || alertMessages.Last ().Title != title)
                {
					alertMessages.Enqueue(new AlertInfo(message, title, dismissedAction));
                    showAlert = alertMessages.Count == 1;
                }                
            }
            finally
            {
                sync.Release ();
            }

			// Shown after the lock is released, since dismissal takes the lock again.
			if (showAlert)
			{
				ShowAlert(message, title, dismissedAction);
			}
		}

		public static async Task ShowAsync(string message = null, string title = null, bool forceShow = false, EventHandler<EventArgs> dismissedAction = null)
		{
			if (!forceShow)
			{
				IQStateManager state = QContext.Container.Resolve<IQStateManager>();
				if (state != null)
				{
					if (!state.CurrentAppState.DisplayExceptionMessagesInAlerts)
					{
						// ignore the alert request
						return;
					}
				}
			}

			bool showAlert = false;
			await sync.WaitAsync ();
			try {
                if (alertMessages == null)
                {
					alertMessages = new Queue<AlertInfo>();
                }

				if (!alertMessages.Any() || alertMessages.Last().Message != message || alertMessages.Last().Title != title)
                {
					alertMessages.Enqueue(new AlertInfo(message, title, dismissedAction));
                    showAlert = alertMessages.Count == 1;
                }
			} finally {
				sync.Release ();
			}

            if(showAlert)
            {
				// When the alert is only queued behind another, the returned task completes
				// without waiting for it to appear.
				await ShowAlertAsync (message, title, dismissedAction);
			}
		}

		/// <summary>
		/// Drops the dismissed head, then shows the next entry through the synchronous path, even
		/// if ShowAsync queued it, or, with nothing left, completes every waiter.
		/// </summary>
		private static void AlertDismissedHandler()
		{
			bool showNext = false;
			EventHandler<EventArgs> dismissedAction = null;

			string message = null;
			string title = null;
			try {
				sync.Wait ();
				if (alertMessages.Any())
				{
					alertMessages.Dequeue();
				}

				if (alertMessages.Any())
				{
					var alertInfo = alertMessages.Peek();
					message = alertInfo.Message;
					title = alertInfo.Title;
					dismissedAction = alertInfo.DismissedAction;
					showNext = true;
				}
				else if(taskCompletionList != null)
				{
					foreach(var taskCompletionSource in taskCompletionList)
					{
						taskCompletionSource.SetResult(true);
					}

					taskCompletionList.Clear ();
				}
			} finally {
				sync.Release ();
			}

			if (showNext)
			{
				ShowAlert (message, title, dismissedAction);
			}
		}

		/// <summary>
		/// With no alert queued the task is already complete; otherwise it completes when
		/// dismissals empty the queue.
		/// </summary>
		public static Task WaitForAlertsAsync()
		{
			var src = new TaskCompletionSource<bool>();
			try {
				sync.Wait ();
				if (alertMessages != null && alertMessages.Any())
				{
					if(taskCompletionList == null)
					{
						taskCompletionList = new List<TaskCompletionSource<bool>>(1);
					}

					taskCompletionList.Add(src);
				}
				else
				{
					src.SetResult(true);
				}
			} finally {
				sync.Release ();
			}

			return src.Task;
		}

		public static void ShowNotification(string message)
		{
			if (string.IsNullOrEmpty(message))
			{
				return;
			}

			string notificationToShow = null;

			try
			{
				sync.Wait();
				if (notificationMessages == null)
				{
					notificationMessages = new Queue<string>();
				}

				if(notificationTimer == null)
				{
					// Created and wired once, on the first notification, then fires every 3500 ms
					// while started.
					notificationTimer = QContext.Container.Resolve<IQTimer>(new Unity.Resolution.ParameterOverride("name", "Alert notification timer"));
					notificationTimer.MillisecondsDueTime = 3500;
					notificationTimer.Recurring = true;
					notificationTimer.WaitForCallbackCompletion = true;

					notificationTimer.OnTimerExpired += () => {
						string notificationToTry = null;

						sync.Wait();
						try
						{
							// Each tick drops the shown head, then shows the new head or, when
							// none is left, stops the timer; the early return still releases the
							// lock in finally.
							if(notificationMessages.Any())
							{
								notificationMessages.Dequeue();
								if(!notificationMessages.Any())
								{
									notificationTimer.Stop();
									return;
								}

								notificationToTry = notificationMessages.Peek();
							}
						}
						finally
						{
							sync.Release();
						}

						DisplayNotification(notificationToTry);
					};
				}

				// A repeat of the last queued message is dropped; with [X] showing, Y gives [X, Y]
				// and appears on the next tick.
				if (!notificationMessages.Any() || notificationMessages.Last() != message)
				{
					notificationMessages.Enqueue(message);
					if (notificationMessages.Count == 1)
					{
						notificationToShow = message;
					}

					notificationTimer.Start();
				}
			}
			finally
			{
				sync.Release();
			}

			if(notificationToShow != null)
			{
				DisplayNotification(notificationToShow);
			}
		}

		private static void DisplayNotification(string message)
		{
			// A tick that finds the queue empty passes null here, and nothing is shown.
			if(!string.IsNullOrEmpty(message))
			{
				IQNotificationBar notification = CreateNotification(message);
				notification.Show();
			}
		}

		/// <summary>
		/// Resolves a view only for device feedback; nothing is queued or shown.
		/// </summary>
		public static void Vibrate(long durationMs)
		{
			IQAlert alert = CreateAlert();
			alert.Vibrate(durationMs);
		}

		public static void Beep()
		{
			IQAlert alert = CreateAlert();
			alert.Beep();
		}
	}
}

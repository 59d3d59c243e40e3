/*
 * Shows notifications through a design-library Snackbar attached to an anchor view. A Snackbar
 * that has been shown is not reused. SetMessage and ShowNotification build a fresh one once the
 * current one has displayed, carrying over the message, the duration read from the base class, the
 * shared callback and the optional indeterminate progress bar. The parameterless constructor used
 * by Unity injection only prepares the anchor and the progress bar. SetMessage or ShowNotification
 * must therefore run before SetAction.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Play.Droid
{
	public class QNotificationBar : QNotificationBarBase
	{
		#region Instance Variables

		private Snackbar snackBar;
		private readonly ProgressBar progressBar;
		private Snackbar.SnackbarLayout snackBarLayout;
		private bool notificationBarHasDisplayed;
		private bool shouldShowProgressBar;
		private View anchorView;

		#endregion

		#region Properties

		/// <summary>
		/// One callback instance is attached to every Snackbar this object creates, so
		/// OnNotificationBarDisplayed subscribers keep receiving events across recreations.
		/// </summary>
		public SnackbarCallback Callback;

		public bool ShouldShowProgressBar
		{
			get
			{
				return shouldShowProgressBar;
			}
			// Adds or removes the progress bar on the current Snackbar layout right away.
			// CreateSnackBar reapplies the stored value to each new layout.
			set
			{
				if (value && !IsProgressBarAdded())
				{
					snackBarLayout.AddView(progressBar);
				}
				else if (!value && IsProgressBarAdded())
				{
					snackBarLayout.RemoveView(progressBar);
				}
				shouldShowProgressBar = value;
			}
		}

		public override bool IsVisible
		{
			get
			{
				return snackBar != null && snackBar.IsShown;
			}
		}

		#endregion

		#region Constructors

		[Unity.InjectionConstructor]
		public QNotificationBar()
		{
			// Walks the decor view through child 0, child 1, child 0 and child 1 to reach the
			// ContentFrameLayout. If any step has a different shape, the root view stays the
			// anchor.
			anchorView = QAndroidContext.CurrentContext.Window.DecorView.RootView;
			if (anchorView is ViewGroup rootView)
			{
				if (rootView.GetChildAt(0) is ViewGroup linearLayout)
				{
					if (linearLayout.GetChildAt(1) is ViewGroup contentView)
					{
						if (contentView.GetChildAt(0) is ViewGroup actionBarOverlayLayout)
						{
							if (actionBarOverlayLayout.GetChildAt(1) is Android.Support.V7.Widget.ContentFrameLayout contentFrame)
							{
								anchorView = contentFrame;
							}
						}
					}
				}
			}

			Callback = new SnackbarCallback();

			progressBar = new ProgressBar(QAndroidContext.CurrentContext);
			progressBar.Indeterminate = true;
			progressBar.IndeterminateDrawable.SetColorFilter(QTheme.PrimaryColor.ToColor(),
			                                                 PorterDuff.Mode.Multiply);
		}

		public QNotificationBar(Context context, View view, string message = "")
			: base(message)
		{
			this.message = message;
			anchorView = view;

			Callback = new SnackbarCallback();
			progressBar = new ProgressBar(context);
			progressBar.Indeterminate = true;
			progressBar.IndeterminateDrawable.SetColorFilter(QTheme.PrimaryColor.ToColor(),
			                                                 PorterDuff.Mode.Multiply);

			CreateSnackBar();
		}

		#endregion

		public override void Dismiss()
		{
			if (snackBar != null && snackBar.IsShown)
			{
				snackBar.Dismiss();
			}
		}

		public override void SetMessage(string message)
		{
			if (snackBar == null || notificationBarHasDisplayed)
			{
				CreateSnackBar();
			}

			this.message = message;
			snackBar.SetText(message);
		}

		public override void Show()
		{
			ShowNotification();
		}

		public override Task ShowNotificationAsync()
		{
			throw new NotSupportedException();
		}

		public override void ShowNotification()
		{
			if (snackBar == null || notificationBarHasDisplayed)
			{
				// An indefinite bar never hides itself, so it is dismissed before being replaced;
				// timed bars are left to expire.
				if (snackBar != null && snackBar.Duration == Snackbar.LengthIndefinite)
				{
					snackBar.Dismiss();
				}
				CreateSnackBar();
			}

			snackBar.Show();

			// Marks this Snackbar as used, so the next message or show builds a new one.
			notificationBarHasDisplayed = true;
		}

		public override void SetDuration(QNotificationDuration seconds)
		{
			SetSnackbarDuration((int) seconds);
		}

		public override void SetDuration(int seconds = 5)
		{
			SetSnackbarDuration(seconds);
		}

		#region Private Methods

		private void SetSnackbarDuration(int seconds)
		{
			duration = seconds;
			// Any value of -1 or below means indefinite; otherwise seconds become milliseconds, so
			// 5 becomes 5000. Only an existing Snackbar is updated here, and the stored value
			// feeds later ones.
			if (seconds <= -1)
			{
				snackBar?.SetDuration(Snackbar.LengthIndefinite);
			}
			else
			{
				snackBar?.SetDuration(seconds*1000);
			}
		}

		private void CreateSnackBar()
		{
			// A view can have only one parent, so the progress bar is detached from the old layout
			// before it can be added to the new one.
			if (snackBarLayout != null && IsProgressBarAdded())
			{
				snackBarLayout.RemoveView(progressBar);
			}

			var snackBarDuration = GetDuration();
			// -1 maps to an indefinite bar; other values are seconds, so 3 becomes 3000 ms.
			var durationMs = snackBarDuration == -1
				                 ? Snackbar.LengthIndefinite
				                 : snackBarDuration*1000;

			snackBar = Snackbar.Make(anchorView, message, durationMs);
			snackBar.AddCallback(Callback);

			snackBarLayout = (Snackbar.SnackbarLayout)snackBar.View;
			ShouldShowProgressBar = shouldShowProgressBar;

			notificationBarHasDisplayed = false;
		}

		private bool IsProgressBarAdded()
		{
			if (snackBarLayout == null)
			{
				return false;
			}

            return snackBarLayout.IndexOfChild(progressBar) != -1;
		}

		#endregion

		public override void SetAction(string actionText, Action action)
		{
			// Acts on the current Snackbar only; one created later by SetMessage or
			// ShowNotification does not carry this action.
			snackBar.SetActionTextColor(QTheme.PrimaryColor.ToColor());
			snackBar.SetAction(actionText, (view) =>
				{
					// A null action is ignored when the button is tapped.
					action?.Invoke();
				});
		}

		#region Subclasses

		public class SnackbarCallback : Snackbar.Callback
		{
			public event EventHandler OnNotificationBarDisplayed;

			public override void OnShown(Snackbar snackbar)
			{
				// Raised before the base handler runs.
				OnNotificationBarDisplayed?.Invoke(this, new EventArgs());
				base.OnShown(snackbar);
			}
		}

		#endregion
	}
}
